/*
 * Game-over panel that either offers a timed revive or shows the final result, chosen from the
 * coins earned in the run. SetWhy must run before OnGameOver, because OnGameOver picks its branch
 * from the coin count that SetWhy stores. The revive branch starts a once-per-second countdown and
 * a per-frame fill drain. A watched reward video leads to ContinueGame, while an expired countdown
 * or an unwatched video falls through to ShowOver.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PanelGameOver : MonoBehaviour
{

    public Text whyText;
    public GameObject timeNode;
    public Image c;
    public Text time;
    public GameObject btn_share;
    public GameObject btn_restart;
    public GameObject coinNode;
    public Text coinTxt;
    public GameObject title;

    public GameMgr gameMgr;
    int tempCoin;
    // Use this for initialization
    void Start()
    {
    }

    public const int maxTime = 5;
    int timeCut = 0;
    float cutTime = 0;
    bool wath_Finish = false;
    void Update()
    {
        if (timeCut > 0)
        {
            cutTime -= Time.deltaTime;
            // The fill drains smoothly every frame while TimeCutDown ticks whole seconds; with 2.5
            // seconds left the fill is 2.5 / 5 = 0.5.
            c.fillAmount = cutTime / maxTime;
        }
    }

    public void SetWhy(string why, int coin)
    {
        whyText.text = why;
        coinTxt.text = "+" + coin.ToString();
        tempCoin = coin;
    }

    public void OnGameOver()
    {
        // Assigning replaces any earlier handler, so reward-video results reach this panel.
        Ads.OnAdsFinished = OnAdsFinished;
        // Reset on each game over so a reward recorded for an earlier video cannot count.
        wath_Finish = false;
        // Coin tiers: under 100 goes straight to the result, 100 to 199 may show an interstitial
        // first, and 200 or more offers the revive.
        if (tempCoin < 100)
        {
            ShowOver(false);
        }
        else if (tempCoin < 200)
        {
            // Unity's integer Random.Range excludes the upper bound, so the roll is 1 to 99 and
            // only 1 to 29 pass, 29 chances in 99.
            if (Random.Range(1, 100) < 30)
            {
                Ads.ShowAds(Ads.AdsType.interstitial);
            }
            ShowOver(false);
        }
        else
        {
            if (Random.Range(1, 100) < 50)
            {
                Ads.ShowAds(Ads.AdsType.interstitial);
            }
            ShowContinue();
        }
    }

    void ShowContinue()
    {
        title.SetActive(false);
        coinNode.SetActive(false);
        whyText.gameObject.SetActive(true);
        timeNode.SetActive(true);
        btn_restart.SetActive(false);

        cutTime = maxTime;
        // timeCut counts whole seconds for TimeCutDown, which first fires one second later and
        // then every second, so the countdown ends on the fifth call.
        timeCut = maxTime;
        time.text = timeCut.ToString();
        InvokeRepeating("TimeCutDown", 1, 1);

        time.text = "REVIVE";
        btn_share.SetActive(false);
        gameObject.SetActive(true);
    }

    void ShowOver(bool showAds)
    {
        // Stops the revive countdown so a later tick cannot call ShowOver again.
        CancelInvoke("TimeCutDown");
        title.SetActive(true);
        whyText.gameObject.SetActive(false);
        timeNode.SetActive(false);
        coinNode.SetActive(true);
        // Each button starts 200 units below its resting position and slides back up in 0.2
        // seconds; pos1 holds the resting spot captured before the shift.
        var pos1 = btn_restart.transform.localPosition;
        btn_restart.transform.localPosition = pos1 - new Vector3(0, 200, 0);
        btn_restart.SetActive(true);
        btn_restart.transform.DOLocalMoveY(pos1.y, 0.2f);

        pos1 = btn_share.transform.localPosition;
        btn_share.transform.localPosition = pos1 - new Vector3(0, 200, 0);
        btn_share.SetActive(true);
        btn_share.transform.DOLocalMoveY(pos1.y, 0.2f);

        gameObject.SetActive(true);

        if (showAds)
        {
            Ads.ShowAds(Ads.AdsType.interstitial);
        }
    }

    void TimeCutDown()
    {
        timeCut--;
        if (timeCut <= 0)
        {
            ShowOver(false);
        }
        else
        {

        }
    }

    public void ShowAds()
    {
        // No video can play in the editor, so the revive is granted at once.
        if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
        {
            ContinueGame();
        }
        else
        {
            Ads.ShowAds(Ads.AdsType.rewardVideo);
        }
    }

    void OnAdsFinished(Ads.AdsType _type, string argType = null, double argAmount = 0)
    {
        // A call with a non-null argType only marks the video as watched; a later call with a null
        // argType decides between reviving, if it was marked, and showing the result.
        if (_type == Ads.AdsType.rewardVideo)
        {
            if (argType != null)
            {
                wath_Finish = true;
            }
            else
            {
                if (wath_Finish)
                {
                    Invoke("ContinueGame", 0.1f);
                }
                else
                {
                    ShowOver(false);
                }
            }
        }
    }

    void ContinueGame()
    {
        // Stops the countdown so it cannot show the result screen after the game has resumed.
        CancelInvoke("TimeCutDown");
        gameMgr.ContinueGame();
    }
}
