/*
 * Main menu that shows the coin balance, toggles sound, and gates the two PVP entries. The sound
 * button copies its sprite from the soundOn or soundOff renderer to match DataModel. Each time the
 * menu is enabled it counts visits in PlayerPrefs, and after enough visits it may show the ads
 * icon one second later; OnDisable closes the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Firebase.Analytics;

public class PanelMain : MonoBehaviour
{
    // Public in Editor UI
    public Text coin;
    public GameMgr gameMgr;
    public SpriteRenderer soundOn;
    public SpriteRenderer soundOff;
    public SpriteRenderer sound3;
    public Image sound;		// 音效按钮

    public GameObject tips;

    // Use this for initialization
    void Start()
    {
        UpdateSound();
    }

    void FixedUpdate()
    {
        // Refreshes the label every physics step rather than on change, so a change to
        // DataModel.coin appears without any call into this panel.
        coin.text = DataModel.Instance.coin.ToString();
    }

    public void ChangeSoundStat()
    {
        DataModel.Instance.isAudioOn = !DataModel.Instance.isAudioOn;
        // gameMgr applies the new setting before the button icon is redrawn from it.
        gameMgr.SetAudio();
        UpdateSound();
    }

    void UpdateSound()
    {
        if (DataModel.Instance.isAudioOn)
        {
            sound.sprite = soundOn.sprite;
        }
        else
        {
            sound.sprite = soundOff.sprite;
        }
    }

    // 实例化出来之后被调用
    void OnEnable()
    {
        int iconCount = PlayerPrefs.GetInt("ShowBelriniaAdsIcon", 0);
        iconCount += 1;
        
        // The stored count stops at 9, so the first nine enables only count; every later enable
        // reads 9, becomes 10, and has a 29-in-99 chance to show the icon.
        if (iconCount < 10)
        {
            PlayerPrefs.SetInt("ShowBelriniaAdsIcon", iconCount);
        }
        else if (Random.Range(1, 100) < 30)
        {
            Invoke("ShowBelriniaAdsIcon", 1.0f);
        }

        // Clears any tip left from the previous visit.
        HideTips();
    }

    // Belrinia Ads
    void ShowBelriniaAdsIcon()
    {
        BelriniaAdsMgr.Instance.ShowIcon(BelriniaAdsIconPosition.Right);
    }

    // Belrinia Ads
    void OnDisable()
    {
        // Closes the icon whenever the menu is disabled so it never stays over other screens, and
        // drops a pending call that would show it there.
        CancelInvoke("ShowBelriniaAdsIcon");
        BelriniaAdsMgr.Instance.CloseIcon();
    }

    public void StartPvpMatch()
    {
        // Checks the remaining chances first and connectivity second; either failure shows a
        // two-second tip instead of starting a match.
        if (DataModel.Instance.pvpTotalLeftTimes <= 0)
        {
            ShowTips("The limit of PVP chances has been reached today.");
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ShowTips("The network is not available.");
            return;
        }

        gameMgr.StartPvpMatch();
    }

    void ShowTips(string str)
    {
        tips.transform.GetChild(0).GetComponent<Text>().text = str;
        tips.SetActive(true);
        // Restarting the timer keeps a new tip on screen for its full two seconds.
        CancelInvoke("HideTips");
        Invoke("HideTips", 2f);
    }

    void HideTips()
    {
        tips.SetActive(false);
    }

    public void StartPvpRank()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            ShowTips("The network is not available.");
            return;
        }

        gameMgr.StartPvpRank();
    }
}
