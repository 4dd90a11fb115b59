/*
 * Runs the computer opponent for PvP on its own spline and plays the same drift-area game as
 * CarMgr without any input. It keeps private copies of the drift areas, rebuilt through the
 * onRefrushArea callback it installs on DriftAreaMgr, so its flags never change the player's
 * areas. LateUpdate presses automatically when an area is entered and releases once the car passes
 * the area's end. OnDriftBegin, OnDriftEnd and OnDriftLine then pick timing results at random,
 * weighted by ai_win_fail and IsMeWin, and report drift, score, combo and mistakes to
 * gameMgr.pvpUsersInfo.other. Init must run before SetInitSpeed or StartRun so that initSpeed
 * holds the starting Speed.
 */
using System.Collections.Generic;
using DG.Tweening;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using UnityEngine;
using UnityEngine.Rendering;

public class CarMgrAI : SplineController
{
    public GameMgr gameMgr;
    public CarData carData;
    public PanelGameing panelGameing;
    /// <summary>
    /// Selects a branch of the random outcomes: above 0, below 0 or exactly 0, in OnDriftBegin,
    /// OnDriftEnd and OnDriftLine.
    /// </summary>
    public int ai_win_fail;

    private bool isTurning = false;
    private float initSpeed;

    public float checkOffset;

    private static float trun_val = 40.0f;
    
    /// <summary>
    /// Snapshot of an EffectArea's values; every field is a value type, so changing a copy leaves
    /// the source area untouched.
    /// </summary>
    public class EffectAreaAI
    {
        public bool acted;
        public int idx;
        public bool isLine;
        public float from;
        public float to;
        public float dir;
        public bool waitEnterCombo;
        public bool comboLost;
        public bool isLast;
        public bool isUsed;
        public bool isStop;
        
        public bool isTouchAIDown;
        public bool isTouchAIUp;
        
        public EffectAreaAI(EffectArea effectArea)
        {
            this.acted = effectArea.acted;
            this.idx = effectArea.idx;
            this.isLine = effectArea.isLine;
            this.from = effectArea.from;
            this.to = effectArea.to;
            this.dir = effectArea.dir;
            this.waitEnterCombo = effectArea.waitEnterCombo;
            this.comboLost = effectArea.comboLost;
            this.isLast = effectArea.isLast;
            this.isUsed = effectArea.isUsed;
            this.isStop = effectArea.isStop;
            
            isTouchAIDown = false;
            isTouchAIUp = false;
        }
    }
    /// <summary>
    /// Rebuilt whole by onRefrushArea; areas the AI finishes are removed from this list only.
    /// </summary>
    public List<EffectAreaAI> show = new List<EffectAreaAI>();
    private EffectAreaAI effectAreaCurIn;
    private bool isTouchDown;
    private bool run;
    
    
    private DriftAreaMgr _driftAreaMgr;
    
    public void SetInitSpeed(float sp = -1f)
    {
        if (sp > 0)
        {
            initSpeed = sp;
        }
        Speed = initSpeed;
    }
    public void Init()
    {
        // Captures the current Speed as the base; without this call initSpeed stays 0, and
        // StartRun would set Speed to 0.
        initSpeed = Speed;
    }
    
    public void ChangeCar(CarData _carData)
    {
        if (carData != null)
        {
            carData.UnSelect();
        }
        carData = _carData;
        carData.Select(this);
    }
    
    public void StartWait()
    {
        run = false;
        // Returns early when no car has been chosen yet.
        if (this.carData == null)
        {
            return;
        }
        ResetTurn();
        carData.gameObject.SetActive(false);
    }
    public void StartRun()
    {
        // Combo count and score start from zero in each race.
        comboVal = 0;
        curScore = 0;
        Clamping = CurvyClamping.Clamp;
        Position = 0;
        Speed = initSpeed;
        Prepare();
        Play();
        
        effectAreaCurIn = null;
        isTouchDown = false;
        run = true;
        stoping = false;
        
        carData.gameObject.SetActive(true);
        // Sits at +0.4, the opposite side from the player's -0.4 in PvP.
        carData.transform.localPosition=new Vector3(0.4f, 0, 0);
    }

    /// <summary>
    /// Runs even when no turn is active, and does no camera or hit-line work.
    /// </summary>
    public void ResetTurn()
    {
        isTurning = false;
        carData.body.transform.DOKill(false);
        carData.body.transform.DOLocalRotate(Vector3.zero, 0.2f);
        carData.wheelFL.transform.localEulerAngles = Vector3.zero;
        carData.wheelFR.transform.localEulerAngles = Vector3.zero;

        DriftStop();
    }
    public void TurnLeft()
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;

        carData.body.transform.DOLocalRotate(new Vector3(0f, trun_val, 0f), 0.2f);
        carData.wheelFL.transform.localEulerAngles = new Vector3(0f, -trun_val, 0f);
        carData.wheelFR.transform.localEulerAngles = new Vector3(0f, -trun_val, 0f);
        
        DriftStart();
    }
    public void TurnRight()
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;

        carData.body.transform.DOLocalRotate(new Vector3(0f, -trun_val, 0f), 0.2f);
        carData.wheelFL.transform.localEulerAngles = new Vector3(0f, trun_val, 0f);
        carData.wheelFR.transform.localEulerAngles = new Vector3(0f, trun_val, 0f);
        DriftStart();
    }
    public void TurnMid()
    {
        if (isTurning)
        {
            return;
        }
        isTurning = true;
        DriftStart();
    }

    void DriftStart()
    {
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(true);
        }

        carData.effectSmoke.SetActive(true);
    }
    void DriftStop()
    {
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(false);
        }
        carData.effectSmoke.SetActive(false);
    }

    public void OnHitLine(int level)
    {
      
    }
    /// <summary>
    /// Has no guard or timer, so the boost lasts until OnLand or SetInitSpeed sets Speed back.
    /// </summary>
    public void OnSpeed()
    {
        Speed = initSpeed*1.5f;
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(true);
        }

        carData.effectSmoke.SetActive(true);
    }
    public void OnFly()
    {
        for (int i = 0; i < carData.effectCar.Length; i++)
        {
            carData.effectCar[i].SetActive(false);
        }
    }

    public void OnLand()
    {
        Speed = initSpeed;
        carData.effectSmoke.SetActive(false);
        if (Random.Range(0, 100) < 50)
        {
            TurnLeft();
        }
        else
        {
            TurnRight();
        }
        
        Invoke("ResetLand", 0.2f);
    }

    void ResetLand()
    {
        ResetTurn();
    }

    /// <summary>
    /// Setter only; it replaces DriftAreaMgr's onRefrushArea delegate rather than adding to it.
    /// </summary>
    public DriftAreaMgr driftAreaMgr
    {
        set
        {
            _driftAreaMgr = value;
            _driftAreaMgr.onRefrushArea = onRefrushArea;
        }
    }
    void onRefrushArea()
    {
        // The copies take the current flags of the player's areas, so an area the player already
        // used starts out used here, and earlier AI progress is discarded.
        show.Clear();
        List<EffectArea> l = _driftAreaMgr.show;
        foreach (var tmp in l)
        {
            EffectAreaAI ai = new EffectAreaAI(tmp);
            show.Add(ai);
        }
    }

    /// <summary>
    /// Follows CarMgr.OnTouchDown, except that a line area is dropped only from the AI's list and
    /// results go to the private handlers below instead of delegates.
    /// </summary>
    public void OnTouchDown()
    {
        if (!run)
        {
            return;
        }
        if (effectAreaCurIn == null)
        {
            isTouchDown = true;
        }
        else
        {
            if (effectAreaCurIn.isLine)
            {
                show.Remove(effectAreaCurIn);
                OnDriftLine(effectAreaCurIn.isLast);
                effectAreaCurIn = null;
                isTouchDown = false;
            }
            else
            {
                if (!effectAreaCurIn.acted)
                {
                    if (Mathf.Abs(AbsolutePosition - effectAreaCurIn.from) < checkOffset)
                    {
                        if (effectAreaCurIn.waitEnterCombo)
                        {
                            effectAreaCurIn.waitEnterCombo = false;
                        }
                    }
                }
                
                OnDriftBegin(effectAreaCurIn.dir);
                isTouchDown = true;
            }

        }
    }

    /// <summary>
    /// Any release while an area is current ends the drift and straightens the car; no position is
    /// checked, because OnDriftEnd picks the result at random.
    /// </summary>
    public void OnTouchUp()
    {
        if (!isTouchDown)
        {
            return;
        }
        if (!run)
        {
            return;
        }
        if (effectAreaCurIn == null)
        {
            return;
        }
        
        isTouchDown = false;
        OnDriftEnd();
        ResetTurn();
    }

    public void StopPvp()
    {

        // OnDriftEnd reports the score of a drift cut short by the stop.
        ResetTurn();
        run = false;
        OnDriftEnd();
        stoping = true;
        stopTime = StopTimeMax;
    }

    private bool stoping = false;
    private float stopTime;
    private float StopTimeMax = 1f;
    private void LateUpdate()
    {
  
        if (stoping)
        {
            stopTime -= Time.deltaTime;
            // Ramp example: 0.25 s after StopPvp, stopTime is 0.75, so Speed is 75% of initSpeed;
            // the finishing branch runs once stopTime reaches 0.
            if (stopTime > 0)
            {
                Speed = Mathf.Lerp(0, initSpeed, stopTime/StopTimeMax);
            }
            else
            {
                ResetTurn();
                stoping = false;
                Stop();
                carData.Stop();
                effectAreaCurIn = null;
                isTouchDown = false;
                run = false;
                gameMgr.OnPvpFinish();
            }
            
            return;
        }
        if (!run)
        {
            return;
        }

        float pos = AbsolutePosition;
        if (effectAreaCurIn == null)
        {
            foreach (var tmp in show)
            {
                if (tmp.isStop)
                {
                    if (pos >= tmp.from)
                    {
                        //碰撞就让别人停止
                        StopPvp();
                        return;
                    }
                }
                
                if (!tmp.isUsed)
                {
                    // Entering an area presses at once, so every non-line area is driven as a
                    // drift.
                    if (pos >= tmp.from-checkOffset && pos <= tmp.to+checkOffset)
                    {
                        effectAreaCurIn = tmp;
                        effectAreaCurIn.isUsed = true;

                        OnTouchDown();
                        return;
                    }
                }
                
            }
        }

        if (effectAreaCurIn == null)
        {
            return;
        }

        if (pos > effectAreaCurIn.to + checkOffset)
        {
            // An area left without any drift is simply dropped as current, and no miss is
            // reported.
            if (!effectAreaCurIn.acted)
            {
                //没有漂移 直接继续找下一个
            }
            else
            {
                // Still held at the end: releasing now reports the end of the drift.
                if (isTouchDown)
                {
                    OnTouchUp();
                }
                else
                {
                    //连漂结束
                    show.Remove(effectAreaCurIn);
                }
                
            }
            effectAreaCurIn = null;
            
            return;
        }
        
        if (isTouchDown)
        {
            if (!effectAreaCurIn.isLine)
            {
                // Each frame of the hold updates and reports the running score.
                effectAreaCurIn.acted = true;

                
                OnDrift();
            }
        }
        else
        {
            // Same combo-loss rule as CarMgr, but no event is raised.
            if (effectAreaCurIn.waitEnterCombo && pos > effectAreaCurIn.from + checkOffset && !effectAreaCurIn.isLine)
            {
                effectAreaCurIn.waitEnterCombo = false;
                effectAreaCurIn.comboLost = true;
            }
        }
    }

    /// <summary>
    /// Counts consecutive good drift ends; Combo is reported from the second one on, and any soon,
    /// late or miss result resets the count.
    /// </summary>
    private int comboVal = 0;
    /// <summary>
    /// AbsolutePosition when the drift began; OnDrift measures the score from here.
    /// </summary>
    private float carDriftBeginPos;
    void OnDriftBegin(float dir)
    {
        gameMgr.pvpUsersInfo.other.BeginDrift();
        // A dir above 2 turns left, below -2 turns right, and anything from -2 to 2 drifts
        // straight; e.g. dir 5 calls TurnLeft.
        if (dir > 2f)
        {
            TurnLeft();
        }   
        else if(dir < -2f)
        {
            TurnRight();
        }
        else
        {
            TurnMid();
        }
        carDriftBeginPos = AbsolutePosition;
        //判断 输赢的AI====================
        
        
        if (ai_win_fail > 0)
        {
            //ai赢
            if (gameMgr.pvpUsersInfo.IsMeWin())
            {
                
            }
            else
            {
                
            }
        }  
        else if (ai_win_fail < 0)
        {
            //ai输
            if (!gameMgr.pvpUsersInfo.IsMeWin())
            {
                // Below zero with IsMeWin false, half of all drifts start too soon.
                int roll=Random.Range(0, 100);
                if (roll < 50)
                {
                    OnSoon();
                }
            }
            else
            {
                
            }
        }
        else
        {
            // At zero, 5% of drifts start too soon.
            int roll=Random.Range(0, 100);
            if (roll < 5)
            {
                OnSoon();
            }
            else
            {
                
            }
        }
        
    }

    
    int curScore = 0;
    void OnDriftEnd()
    {
        // Reports the last score, then zeroes it for the next drift.
        gameMgr.pvpUsersInfo.other.EndDrift(curScore);
        curScore = 0;
        
        if (ai_win_fail > 0)
        {
            //ai赢
            if (gameMgr.pvpUsersInfo.IsMeWin())
            {
                // Above zero, a combo follows every time IsMeWin is true, and 80% of the time
                // otherwise.
                OnOutCombo();
            }
            else
            {
                if (Random.Range(0, 100) < 80)
                {
                    OnOutCombo();
                }
            }
        }  
        else if (ai_win_fail < 0)
        {
            //ai输
            if (!gameMgr.pvpUsersInfo.IsMeWin())
            {
                // Below zero with IsMeWin false, every drift ends too late.
                OnLate();
            }
        }
        else
        {
            // At zero, rolls 0..4 are late (5%), 5..79 are a combo (75%), and 80..99 give nothing
            // (20%).
            int roll=Random.Range(0, 100);
            if (roll < 5)
            {
                OnLate();
            }
            else if (roll < 80)
            {
                OnOutCombo();
            }
            else
            {
                
            }
        }
    }

    void OnSoon()
    {
        comboVal = 0;
        if (effectAreaCurIn != null)
        {
            // Marks the area so that the OnOutCombo at the end of this drift returns early.
            effectAreaCurIn.comboLost = true;
        }
        gameMgr.pvpUsersInfo.other.ToSoon();
    }

    void OnLate()
    {
        comboVal = 0;
        gameMgr.pvpUsersInfo.other.ToLate();
    }

    void OnMiss()
    {
        comboVal = 0;
        gameMgr.pvpUsersInfo.other.Miss();
    }
    void OnOutCombo()
    {
        if (effectAreaCurIn != null)
        {
            // A drift on an area whose combo is lost never counts toward the combo.
            if (effectAreaCurIn.comboLost)
            {
            
                return;
            }
        }
        
        comboVal++;
        // Example: the first clean end makes comboVal 1 with no report; the second makes it 2 and
        // reports Combo.
        if (comboVal > 1)
        {
            gameMgr.pvpUsersInfo.other.Combo();
        }
        
    }

    void OnDriftLine(bool last)
    {
        if (ai_win_fail > 0)
        {
            //ai赢
            if (gameMgr.pvpUsersInfo.IsMeWin())
            {
                
            }
            else
            {
                
            }
        }  
        else if (ai_win_fail < 0)
        {
            //ai输
            if (!gameMgr.pvpUsersInfo.IsMeWin())
            {
                // The return also skips the boost after a last line.
                OnMiss();
                return;
            }
            else
            {
                
            }
        }
        else
        {
            int roll=Random.Range(0, 100);
            if (roll < 5)
            {
                // The 5% miss at zero still falls through to the boost check.
                OnMiss();
            }
            else
            {
                
            }
        }

        // Passing the last line boosts the car to 1.5 × initSpeed.
        if (last)
        {
            OnSpeed();
        }
    }

    void OnDrift()
    {
        // The score is the distance since the drift began, truncated: a start at 120.0 and a
        // current position of 137.6 give 17.
        curScore = (int) (AbsolutePosition - carDriftBeginPos);
        gameMgr.pvpUsersInfo.other.Drift(curScore);
    }
}
