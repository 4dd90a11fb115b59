/*
 * In-race HUD. Show resets the panel and runs a start countdown that enables touch input at GO and
 * fires OnCutDown. It also animates the life or PVP timer node into view. GameMgr pushes life,
 * combo, drift and total scores through the setters. The judgement popups share one Hide that
 * clears them all, so each new popup replaces the last. In PVP mode, Update drains the match
 * clock, calls gameMgr.OnPvpFinish when the clock runs out, and mirrors both players' scores every
 * frame. The N2 gauge fills from SetN2, and SpeedN2 empties it when it is full.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class PanelGameing : MonoBehaviour
{
    public GameMgr gameMgr;
    public delegate void D_Event();

    public Transform lifeNode;
    public Transform pvpTimeNode;
    public Text num_time;
    public Text text;
    public Text num_life;
    public Text num_lifeMove;
    public GameObject effect_life;
    public Text num_combo;
    public Text num_comboMove;
    public Text driftscore;
    public Text totalscore;
    public int PVP_TIME;
    public GameObject nodeMe;
    public GameObject nodeOther;

    public GameObject[] comboEffect;
    public Image touchImg;
    public AudioSource audio_cutdown;

    public GameObject txt_toosoon;
    public GameObject txt_toolate;
    public GameObject txt_miss;
    public GameObject txt_combolsot;
    public GameObject txt_combo;
    public GameObject txt_perfect;

    /// <summary>
    /// Raised once when the countdown reaches GO; a null value means no listener is attached.
    /// </summary>
    public D_Event OnCutDown;

    /// <summary>
    /// Counts 2, then 1, then GO; the PVP clock stays frozen until it reaches zero.
    /// </summary>
    int countDown = 0;
    int combVal = 0;
    int lifeVal = 0;
    float pvpTimeVal = 0;

    void Awake()
    {
        combVal = 0;
        num_combo.text = string.Empty;
    }
    
    void Update()
    {
        if (gameMgr.pvp_run)
        {
            // N2 is kept as a 0 to 1 fraction, so it drives the fill directly.
            N2Val.fillAmount = N2;

            // The clock runs only after the start countdown and stops once spent, so OnPvpFinish
            // fires once, on the frame the time crosses zero; with 0.02 s left and a 0.05 s frame
            // it becomes -0.03 and finishes.
            if (countDown <= 0 && pvpTimeVal > 0)
            {
                pvpTimeVal -= Time.deltaTime;
                UpdatePvpTime();
                if (pvpTimeVal <= 0)
                {
                    gameMgr.OnPvpFinish();
                }

                // In the last three seconds the countdown sound is started whenever it is not
                // already playing.
                if (pvpTimeVal <= 3 && !audio_cutdown.isPlaying)
                {
                    audio_cutdown.Play();
                }
            }

            SetPvpScore(gameMgr.pvpUsersInfo.me.totalScore);
            SetPvpScore(gameMgr.pvpUsersInfo.other.totalScore, true);
        }
    }

    Vector3 odlPos;
    public void Show (bool firstStart = true)
    {
        gameObject.SetActive (true);
        // DOTween.KillAll stops every tween in the game, not only this panel's, and CancelInvoke
        // drops all pending Hide and countdown calls so a restart begins from a reset state.
        DOTween.KillAll ();
        CancelInvoke ();
        Hide ();
        foreach (var item in comboEffect) {
            item.gameObject.SetActive (false);
        }

        countDown = 2;
        text.text = string.Empty;
        text.gameObject.SetActive (true);
        // The first tick comes after 2 seconds and shows "2", then "1", then "GO" at 4 seconds;
        // the countdown sound is delayed by the same 2 seconds.
        InvokeRepeating ("DoCountDown", 2, 1);
        audio_cutdown.PlayDelayed (2);
        num_combo.gameObject.SetActive (false);
        // On a first start, touch stays off until GO; on a continue it is enabled at once.
        eventTrigger.enabled = !firstStart;
        touchImg.color = new Color (0,0,0,0.3f);
        N2 = 0;
        MoveLife();



        if (gameMgr.pvp)
        {
            totalscore.transform.parent.gameObject.SetActive(false);
            lifeNode.gameObject.SetActive(false);
            pvpTimeNode.gameObject.SetActive(true);

            nodeMe.gameObject.SetActive(true);
            nodeOther.gameObject.SetActive(true);
            nodeMe.transform.Find("name").GetComponent<Text>().text = gameMgr.pvpUsersInfo.me.name;
            nodeMe.GetComponent<Image>().sprite = gameMgr.pvpUsersInfo.me.icon;

            nodeOther.transform.Find("name").GetComponent<Text>().text = gameMgr.pvpUsersInfo.other.name;
            nodeOther.GetComponent<Image>().sprite = gameMgr.pvpUsersInfo.other.icon;
        }
        else
        {
            totalscore.transform.parent.gameObject.SetActive(true);
            lifeNode.gameObject.SetActive(true);
            pvpTimeNode.gameObject.SetActive(false);

            nodeMe.gameObject.SetActive(false);
            nodeOther.gameObject.SetActive(false);
        }

        // The PVP clock is reset to PVP_TIME on every Show, in either mode.
        SetPvpTimeMax(PVP_TIME);
    }

    void DoCountDown()
    {
        text.gameObject.SetActive (false);
        text.gameObject.SetActive (true);

        if (countDown <= 0) {
            eventTrigger.enabled = true;

            text.text = "GO";
            CancelInvoke ("DoCountDown");
            // GO stays on screen for one second before Hide clears it.
            Invoke ("Hide", 1);
            if (OnCutDown != null) {
                OnCutDown ();
            }

            touchImg.DOFade(0, 0.5f);
        } else {
            text.text = countDown.ToString ();
            countDown -- ;
        }
    }

    public void SetPvpTimeMax(int val)
    {
        pvpTimeVal = val;

        UpdatePvpTime();
    }

    void UpdatePvpTime()
    {
        // Only whole seconds are shown: 125.7 gives min 2 and sec 5, displayed as 02:05.
        int min = (int)pvpTimeVal / 60;
        int sec = (int)pvpTimeVal % 60;

        num_time.text = string.Format("{0:00}:{1:00}", min, sec);
    }

    public void SetLifeMax (int val)
    {
        lifeVal = val;
        SetLife (val);
    }

    public void SetLife (int val)
    {
        // Negative values clamp to zero so the label never shows a negative life.
        if (val < 0) {
            val = 0;
        }

        num_lifeMove.gameObject.SetActive (false);
        num_life.text = val.ToString();
        // Only a drop plays the float and the effect, and the floating label always reads -1
        // whatever the size of the drop; lifeVal is then updated so the next call compares against
        // this value.
        if (val < lifeVal) {
            effect_life.SetActive(true);
            num_lifeMove.text = "-1";
            num_lifeMove.color = Color.red;
            num_lifeMove.gameObject.SetActive ( true);
            num_lifeMove.transform.localPosition = num_life.transform.localPosition;
            var t = num_lifeMove.transform.DOLocalMoveY (num_life.transform.localPosition.y - 150, 0.5f);
            t.onComplete = () => {
                num_lifeMove.gameObject.SetActive (false);
                effect_life.SetActive(false);
            };
            t.SetEase (Ease.OutBounce);
        }

        lifeVal = val;
    }

    /// <summary>
    /// Pops a label from zero scale with an overshoot after clearing other popups, then hides it
    /// one second after the scale tween ends; killing tweens on trsf first stops an earlier pop
    /// from finishing midway.
    /// </summary>
    void DOAnim (Transform trsf, float time = 0.2f)
    {
        CancelInvoke ("Hide");
        DOTween.Kill (trsf);
        Hide ();
        trsf.localScale = Vector3.zero;
        trsf.gameObject.SetActive (true);
        var t = trsf.DOScale (1, time);
        t.SetEase (Ease.OutBack).onComplete = () => {
            Invoke ("Hide", 1);
        };
    }

    /// <summary>
    /// Shows a judgement popup for two seconds without a tween; any pending Hide is cancelled so it
    /// cannot cut this popup short.
    /// </summary>
    void DOAnimEx (GameObject go)
    {
        CancelInvoke ("Hide");
        Hide ();
        go.SetActive (true);
        Invoke ("Hide", 2);
    }

    public void OnTooLate ()
    {
        DOAnimEx (txt_toolate);
    }

    public void OnTooSoon ()
    {
        DOAnimEx (txt_toosoon);
    }

    public void OnMiss ()
    {
        DOAnimEx (txt_miss);
    }

    public void OnComboLost ()
    {
        DOAnimEx (txt_combolsot);
    }

    public void SetComboText (string why)
    {
        // Cancelling first stops an earlier timer from clearing the new text early; unlike
        // DOAnimEx, other popups are not hidden here.
        CancelInvoke ("Hide");

        text.color = Color.white;
        text.text = why;
        text.gameObject.SetActive(true);
        Invoke ("Hide", 1);
    }

    void Hide ()
    {
        text.gameObject.SetActive (false);
        txt_toosoon.SetActive (false);
        txt_toolate.SetActive (false);
        txt_miss.SetActive (false);
        txt_combolsot.SetActive (false);
        txt_combo.SetActive (false);
        txt_perfect.SetActive (false);
    }

    public void SetCombo (int val)
    {
        // Repeated values are ignored, so calls with an unchanged combo do nothing.
        if (val == combVal) {
            return;
        }

        bool add = true;
        if (val < combVal) {
            add = false;
        }

        // Completing the previous +1 tween immediately runs its onComplete, so the number it
        // carried is still written before the new tween starts.
        DOTween.Kill (num_comboMove.transform, true);
        if (add) {
            // The return skips the combVal update, so combVal keeps its old value and a second
            // call with 1 shows the perfect popup again.
            if (val == 1) {
                DOAnim (txt_perfect.transform, 0.2f);
                return;
            } else {
                // From two hits on the shown number is one less than val; val 3 shows "2", while
                // combVal stores val itself, so a repeated val is still ignored.
                int shown = val - 1;
                num_combo.gameObject.SetActive (true);
                num_comboMove.text = "+1";
                num_comboMove.gameObject.SetActive (true);
                // The +1 starts 200 units below the counter at double size, then shrinks and rises
                // onto the counter in 0.2 seconds.
                num_comboMove.transform.localPosition = num_combo.transform.localPosition - new Vector3 (0, 200f, 0);
                num_comboMove.transform.localScale = Vector3.one * 2;
                num_comboMove.transform.DOScale (1, 0.2f);
                var t = num_comboMove.transform.DOLocalMoveY (num_combo.transform.localPosition.y, 0.2f);
                t.onComplete = () => {
                    num_comboMove.gameObject.SetActive (false);
                    num_combo.text = shown.ToString ();

                    // Runs when the tween ends with the lowered number as the effect level.
                    OnCombo (shown);
                };
                t.SetEase (Ease.InQuart);

                DOAnim (txt_combo.transform, 0.2f);
            }

        } else {
            // A falling combo updates the counter at once without animation and hides it at zero
            // or below; this branch shows val itself, not val - 1.
            if (val <= 0) {
                num_combo.gameObject.SetActive (false);
            } else {
                num_combo.text = val.ToString ();
                num_combo.gameObject.SetActive (true);
            }
        }

        combVal = val;
    }

    public void SetDriftScore (int val)
    {
        // Zero or negative drift hides the label.
        if (val <= 0) {
            driftscore.gameObject.SetActive (false);
        } else {
            driftscore.gameObject.SetActive (true);
            driftscore.text = val.ToString ();
        }
    }

    public void SetTotalScore (int val)
    {
        totalscore.text = val.ToString ();
    }

    public void SetPvpScore(int val, bool ai = false)
    {
        if (ai)
        {
            // The "score" child is looked up by name on each call, and Update calls this twice per
            // frame in PVP.
            nodeOther.transform.Find("score").GetComponent<Text>().text = val.ToString();
        }
        else
        {
            nodeMe.transform.Find("score").GetComponent<Text>().text = val.ToString();
        }
    }

    public void OnCombo (int level)
    {
        // Levels below 1 do nothing, and levels above the array length use the last effect; level
        // 7 with five effects uses element 4.
        if (level < 1) {
            return;
        }
        if (level > comboEffect.Length) {
            level = comboEffect.Length;
        }
        // Turning the object off and then on activates it again even when it is already showing.
        comboEffect [level - 1].gameObject.SetActive (false);
        comboEffect [level - 1].gameObject.SetActive (true);
    }

    void MoveLife()
    {
        Transform node = null;
        if (gameMgr.pvp)
        {
            node = pvpTimeNode;
        }
        else
        {
            node = lifeNode;
        }

        // The node drops by a fifth of the screen height while doubling in size over one second,
        // then returns to its stored spot and scale over another second; on a 1080-pixel-high
        // screen the drop is 216 units.
        odlPos = node.localPosition;
        Vector3 pos1 = odlPos;
        Vector3 pos2 = new Vector3(pos1.x, pos1.y - (Screen.height / 5), pos1.z);

        Image ImageBK = node.GetComponent<Image>();
        // The background stays invisible until the return tween ends and the fade starts.
        ImageBK.color = new Color(1, 1, 1, 0);

        node.localPosition = pos1;
        node.localScale = Vector3.one * 1;

        node.DOLocalMove(pos2, 1);
        node.DOScale(Vector3.one * 2, 1).onComplete = () =>
        {
            node.localPosition = pos2;
            node.localScale = Vector3.one * 2;
            node.DOLocalMove(pos1, 1);
            node.DOScale(Vector3.one, 1).onComplete = () =>
            {
                ImageBK.DOFade(1, 0.2f);
            };
        };
    }

    public Image N2Val;
    float N2 = 0;
    /// <summary>
    /// Blocks touch input during the start countdown; Show and DoCountDown switch it on and off.
    /// </summary>
    public EventTrigger eventTrigger;
    public void SetN2(float v)
    {
        // Input is a percentage, so 50 gives a half-full gauge of 0.5.
        N2 = v / 100;
    }

    public void SpeedN2()
    {
        // Only a full gauge can be spent; spending empties it and calls gameMgr.SpeedN2.
        if (N2 >= 1)
        {
            N2 = 0;
            gameMgr.SpeedN2();
        }
    }
}
