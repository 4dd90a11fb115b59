using UnityEngine;

/// <summary>
/// The game's start: wires the cars, the drift areas and the panels together and turns the
/// player car's events into a run (lives, drift score, combo, total score, coins) or a PvP race
/// against the AI car.
/// </summary>
public class GameMgr : MonoBehaviour
{
    public CarMgr carMgr;
    public CarMgrAI carMgrAI;
    public DriftAreaMgr driftAreaMgr;

    public PanelMain panelMain;
    public PanelGameing panelGameing;
    public PanelGameOver panelGameOver;
    public PanelPvpSetting panelPvpSetting;
    public PanelPvpMatch panelPvpMatch;
    public PanelPvpGameOver panelPvpGameOver;
    public PanelPvpRank panelPvpRank;
    public PanelPvpRankChange panelPvpRankChange;

    public CarData[] carDataList;
    public CarData[] carDataListAI;
    public Sprite[] iconList;
    public int LIFE_MAX;

    public bool pvp;
    public bool pvp_run;
    public PvpUserInfo pvpUsersInfo = new PvpUserInfo();

    /// <summary>
    /// Drift points that fill the N2 gauge; a combo from the second clean release in a row adds
    /// COMBO_SCORE, as PvpUserInfoEnt.Combo does.
    /// </summary>
    private const int N2_MAX = 100;
    private const int COMBO_SCORE = 10;
    private const float SPEED_TIME = 3f;
    private const float RANK_SHOW_DELAY = 1f;

    private bool run;
    private int life;
    private int score;
    private int runStartScore;
    private int combo;
    private int n2;
    private bool drifting;
    private float driftBeginPos;
    private int driftScore;

    void Start()
    {
        carMgr.OnDriftBegin = OnDriftBegin;
        carMgr.OnDrift = OnDrift;
        carMgr.OnDriftEnd = OnDriftEnd;
        carMgr.OnDriftLine = OnDriftLine;
        carMgr.OnOutCombo = OnOutCombo;
        carMgr.OnComboLost = OnComboLost;
        carMgr.OnToSoon = OnToSoon;
        carMgr.OnToLate = OnToLate;
        carMgr.OnMiss = OnMiss;
        carMgr.OnSpeedEx = OnSpeedEx;

        carMgrAI.driftAreaMgr = driftAreaMgr;
        carMgrAI.Init();
        driftAreaMgr.init();
        carMgr.SetCameraNomarlInfo(carMgr.camerRotate.transform.localPosition, carMgr.camerRotate.transform.localRotation);

        PvpRankServer.Instance.onRankUp = (rank, offset) => panelPvpRankChange.Up(rank, offset, RANK_SHOW_DELAY);
        PvpRankServer.Instance.onRankDown = (rank, offset) => panelPvpRankChange.Down(rank, offset, RANK_SHOW_DELAY);

        pvpUsersInfo.me.name = DataModel.Instance.playerName;
        if (DataModel.Instance.playerIcon >= 0)
        {
            pvpUsersInfo.me.icon = iconList[DataModel.Instance.playerIcon];
        }

        SetAudio();
        LIFE_MAX = DataModel.Instance.GetCarCfg(0).life;
        ChangeCar(0, false);
        BackToMenu();
    }

    void Update()
    {
        if (run && !pvp && carMgr.AbsolutePosition >= carMgr.Spline.Length)
        {
            GameOver("Track complete");
        }
    }

    /// <summary>
    /// The play button: a single run with LIFE_MAX lives.
    /// </summary>
    public void StartGame()
    {
        pvp = false;
        pvp_run = false;
        life = LIFE_MAX;
        BeginRun();
        panelGameing.SetLifeMax(LIFE_MAX);
        driftAreaMgr.ResetAreas(false);
        carMgr.StartRun();
    }

    public void StartPvp()
    {
        DataModel.Instance.UsePvpTimes();
        pvp = true;
        pvp_run = true;
        pvpUsersInfo.Reset();
        carMgrAI.ai_win_fail = -PvpRankServer.Instance.CacWinRateVal();
        BeginRun();
        driftAreaMgr.ResetAreas(true);
        carMgr.StartRun(true);
        carMgrAI.StartRun();
    }

    private void BeginRun()
    {
        score = 0;
        runStartScore = 0;
        combo = 0;
        n2 = 0;
        drifting = false;
        driftScore = 0;
        panelMain.gameObject.SetActive(false);
        panelGameing.Show();
        panelGameing.SetCombo(0);
        panelGameing.SetDriftScore(0);
        panelGameing.SetTotalScore(0);
        run = true;
    }

    /// <summary>
    /// The restart button of both game-over panels: back to the menu with the car waiting.
    /// </summary>
    public void BackToMenu()
    {
        run = false;
        pvp = false;
        pvp_run = false;
        panelGameOver.gameObject.SetActive(false);
        panelPvpGameOver.gameObject.SetActive(false);
        panelGameing.gameObject.SetActive(false);
        driftAreaMgr.CancelInvoke("InvokeShowArea");
        driftAreaMgr.Clear();
        carMgr.StartWait();
        carMgrAI.StartWait();
        panelMain.gameObject.SetActive(true);
    }

    /// <summary>
    /// The coins earned are the points scored since the run last started or was revived.
    /// </summary>
    void GameOver(string why)
    {
        run = false;
        EndDrift(0);
        carMgr.StopRun();
        int coin = score - runStartScore;
        DataModel.Instance.coin += coin;
        DataModel.Instance.curScore = score;
        panelGameing.gameObject.SetActive(false);
        panelGameOver.SetWhy(why, coin);
        panelGameOver.OnGameOver();
    }

    /// <summary>
    /// The revive: lives refilled and the run goes on from where the car stopped.
    /// </summary>
    public void ContinueGame()
    {
        panelGameOver.gameObject.SetActive(false);
        life = LIFE_MAX;
        runStartScore = score;
        panelGameing.Show(false);
        panelGameing.SetLifeMax(LIFE_MAX);
        carMgr.ContinueRunReset();
        carMgr.Play();
        run = true;
    }

    /// <summary>
    /// Acts once per match, whether the clock or a car's stop ramp ends it.
    /// </summary>
    public void OnPvpFinish()
    {
        if (!pvp_run)
        {
            return;
        }
        pvp_run = false;
        run = false;
        EndDrift(0);
        carMgr.StopRun();
        carMgrAI.Pause();
        panelGameing.gameObject.SetActive(false);
        panelPvpGameOver.Show();
    }

    public void StartPvpMatch()
    {
        if (DataModel.Instance.playerName == string.Empty)
        {
            panelPvpSetting.Show(panelPvpMatch.StartMatch);
        }
        else
        {
            panelPvpMatch.StartMatch();
        }
    }

    public void SavePvpName(string name, int icon)
    {
        DataModel.Instance.playerName = name;
        DataModel.Instance.playerIcon = icon;
        DataModel.Instance.Saving();
        pvpUsersInfo.me.name = name;
        pvpUsersInfo.me.icon = iconList[icon];
    }

    public void StartPvpRank()
    {
        panelPvpRank.ShowRank();
    }

    public void SetAudio()
    {
        AudioListener.volume = DataModel.Instance.isAudioOn ? 1f : 0f;
    }

    /// <summary>
    /// Gives the player's car, or the AI's with ai, car idx of its own set and that car's speed.
    /// </summary>
    public void ChangeCar(int idx, bool ai)
    {
        CarCfg cfg = DataModel.Instance.GetCarCfg(idx);
        if (ai)
        {
            carMgrAI.ChangeCar(carDataListAI[idx]);
            carMgrAI.SetInitSpeed(cfg.speed);
        }
        else
        {
            carMgr.ChangeCar(carDataList[idx]);
            carMgr.SetInitSpeed(cfg.speed);
        }
    }

    public void SpeedN2()
    {
        n2 = 0;
        carMgr.OnSpeed(SPEED_TIME);
    }

    void OnDriftBegin(float dir)
    {
        if (dir > 2f)
        {
            carMgr.TurnLeft();
        }
        else if (dir < -2f)
        {
            carMgr.TurnRight();
        }
        else
        {
            carMgr.TurnMid();
        }
        drifting = true;
        driftBeginPos = carMgr.AbsolutePosition;
        driftScore = 0;
        if (pvp)
        {
            pvpUsersInfo.me.BeginDrift();
        }
    }

    /// <summary>
    /// The drift score is the distance held since the drift began.
    /// </summary>
    void OnDrift()
    {
        driftScore = (int)(carMgr.AbsolutePosition - driftBeginPos);
        panelGameing.SetDriftScore(driftScore);
        panelGameing.SetTotalScore(score + driftScore);
        panelGameing.SetN2(Mathf.Min(n2 + driftScore, N2_MAX) * 100f / N2_MAX);
        if (pvp)
        {
            pvpUsersInfo.me.Drift(driftScore);
        }
    }

    void EndDrift(int comboLevel)
    {
        if (!drifting)
        {
            return;
        }
        drifting = false;
        carMgr.ResetTurn(comboLevel, true);
        score += driftScore;
        n2 += driftScore;
        panelGameing.SetDriftScore(0);
        panelGameing.SetTotalScore(score);
        if (pvp)
        {
            pvpUsersInfo.me.EndDrift(driftScore);
        }
        driftScore = 0;
    }

    void OnDriftEnd()
    {
        EndDrift(0);
    }

    void OnOutCombo()
    {
        combo++;
        if (combo > 1)
        {
            score += COMBO_SCORE;
            if (pvp)
            {
                pvpUsersInfo.me.Combo();
            }
        }
        panelGameing.SetCombo(combo);
        EndDrift(combo);
    }

    void OnComboLost()
    {
        ResetCombo();
        panelGameing.OnComboLost();
    }

    void ResetCombo()
    {
        combo = 0;
        panelGameing.SetCombo(0);
    }

    void OnToSoon()
    {
        ResetCombo();
        panelGameing.OnTooSoon();
        if (pvp)
        {
            pvpUsersInfo.me.ToSoon();
        }
        LoseLife();
    }

    void OnToLate()
    {
        EndDrift(0);
        ResetCombo();
        panelGameing.OnTooLate();
        if (pvp)
        {
            pvpUsersInfo.me.ToLate();
        }
        LoseLife();
    }

    void OnMiss()
    {
        ResetCombo();
        panelGameing.OnMiss();
        if (pvp)
        {
            pvpUsersInfo.me.Miss();
        }
        LoseLife();
    }

    void OnDriftLine(int lineIdx)
    {
        carMgr.OnHitLine(lineIdx);
    }

    void OnSpeedEx()
    {
        carMgr.OnSpeed(SPEED_TIME);
    }

    /// <summary>
    /// PvP has no lives: its faults cost points instead.
    /// </summary>
    void LoseLife()
    {
        if (pvp || !run)
        {
            return;
        }
        life--;
        panelGameing.SetLife(life);
        if (life <= 0)
        {
            GameOver("Out of lives");
        }
    }
}
