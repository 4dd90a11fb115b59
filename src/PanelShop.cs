/*
 * Runs the car shop screen. Scroll selection arrives through ScrollRectController.SelectIndex in
 * OnCenter, which previews that car and remembers the last unlocked car seen. UpdateUI refreshes
 * prices, ad progress, stats and button states for the previewed car. Cars are unlocked with coins
 * or after enough reward-video views. Open pauses carMgr and swaps to the shop camera and light.
 * Close makes the last unlocked car the active one again, restores the scene lighting and resumes
 * carMgr.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PanelShop : MonoBehaviour
{
    public Canvas canvas;
    public GameMgr gameMgr;
    public CarMgr carMgr;
    public Light ShopCarLight;
    public Light evnirmentLight;
    public DayAndNightControl dayAndNightControl;
    public ScrollRectController scrollRectController;
    public Button btn_coin;
    public Button btn_ads;
    public Text btn_coin_text;
    public Text btn_ads_text;
    public Text totalCoin;
    public Text carLife;
    public Text carSpeed;
    public GameObject carCam;

    public AudioSource unlock;

    /// <summary>
    /// World-space x of the pointer at the previous touch or drag event.
    /// </summary>
    private float lastMovePos;
    private int curSelected;
    /// <summary>
    /// The car restored on Close, so leaving the shop while a locked car is previewed never keeps
    /// that locked car.
    /// </summary>
    private int lastSelectedUnlocked;

    void Start()
    {
        scrollRectController.SelectIndex += OnCenter;
        // Previewing car 0 at start sets curSelected, and sets lastSelectedUnlocked if car 0 is
        // unlocked.
        OnCenter(0);
    }

    public void Open()
    {
        scrollRectController.OnCenter(curSelected);
        UpdateUI();
        Ads.RequestAds(Ads.AdsType.banner);
        // Replaces any other ads-finished handler, so reward results reach this panel while it is
        // open.
        Ads.OnAdsFinished = OnAdsFinished;

        carCam.SetActive(true);
        carMgr.UIShadow.SetActive(true);
        carMgr.Pause();
        gameObject.SetActive(true);
        dayAndNightControl.gameObject.SetActive(false);
        evnirmentLight.enabled = false;
        ShopCarLight.enabled = true;
    }

    public void OnTouch()
    {
        lastMovePos = canvas.worldCamera.ScreenToWorldPoint(Input.mousePosition).x;
    }

    public void OnDrag()
    {
        var pos = canvas.worldCamera.ScreenToWorldPoint(Input.mousePosition);
        // The rotation follows the movement since the previous event, not since the touch began.
        // Dragging 0.5 world units right gives deltaX -0.5, which becomes RotateLookCar(-10).
        float deltaX = lastMovePos - pos.x;
        carMgr.RotateLookCar(deltaX * 20);
        lastMovePos = pos.x;
    }

    public void Close()
    {
        // Uses the last unlocked car's life as the game's maximum life before switching to that
        // car.
        gameMgr.LIFE_MAX = DataModel.Instance.GetCarCfg(lastSelectedUnlocked).life;
        gameMgr.ChangeCar(lastSelectedUnlocked, false);
        carMgr.ResetLookCar();
        carMgr.UIShadow.SetActive(false);
        carMgr.Play();
        gameObject.SetActive(false);
        carCam.SetActive(false);
        dayAndNightControl.gameObject.SetActive(true);
        evnirmentLight.enabled = true;
        ShopCarLight.enabled = false;
    }

    public void OnCenter(int idx)
    {
        carMgr.ResetLookCar();
        gameMgr.ChangeCar(idx, false);
        curSelected = idx;
        // Only unlocked cars become the car that Close restores.
        if (DataModel.Instance.isCarUnlock(curSelected))
            lastSelectedUnlocked = curSelected;
        UpdateUI();
    }

    void UpdateUI()
    {
        int _coin = DataModel.Instance.GetCarCfg(curSelected).coin;

        if (DataModel.Instance.isCarUnlock(curSelected))
        {
            btn_coin_text.text = $"UNLOCKED";
            btn_ads_text.text = $"UNLOCKED";

            btn_coin.interactable = false;
            btn_ads.interactable = false;
            btn_coin_text.color = Color.gray;
            btn_ads_text.color = Color.gray;
        }
        else
        {
            btn_coin_text.text = $"{_coin}";
            // Shows views watched out of views required, for example "2/5".
            btn_ads_text.text = $"{DataModel.Instance.WatchVideoCount(curSelected)}/{DataModel.Instance.GetCarCfg(curSelected).ads}";

            btn_ads.interactable = true;
            btn_ads_text.color = Color.white;

            // The coin button stays disabled while the price exceeds the balance, although the
            // price is still shown.
            if (_coin > DataModel.Instance.coin)
            {
                btn_coin.interactable = false;
                btn_coin_text.color = Color.gray;
            }
            else
            {
                btn_coin.interactable = true;
                btn_coin_text.color = Color.white;
            }

        }

        totalCoin.text = DataModel.Instance.coin.ToString();
        carLife.text = DataModel.Instance.GetCarCfg(curSelected).life.ToString();
        float speed0 = DataModel.Instance.GetCarCfg(0).speed;
        float speed = DataModel.Instance.GetCarCfg(curSelected).speed;
        // Speed is shown relative to car 0. With speed0 10 and speed 12 the text is "+20%", and
        // car 0 itself always shows "+0%".
        carSpeed.text = string.Format("+{0:F0}%", (speed - speed0) * 100 / speed0);
    }

    public void UnlockCarByCoin()
    {
        if (DataModel.Instance.isCarUnlock(curSelected))
            return;
        var cfg = DataModel.Instance.GetCarCfg(curSelected);
        // Nothing happens when the balance is short; UpdateUI already disables the button in that
        // case.
        if (cfg.coin > DataModel.Instance.coin)
            return;
        DataModel.Instance.coin -= cfg.coin;
        DataModel.Instance.SetUnlockCar(curSelected);
        UpdateUI();
        scrollRectController.OnCenter(curSelected);
        PlayUnlock();
        UpdateUI();
    }

    public void UnlockCarByAds()
    {
        if (DataModel.Instance.isCarUnlock(curSelected))
            return;
        var cfg = DataModel.Instance.GetCarCfg(curSelected);
        // A car needing N views unlocks on the first press after the Nth counted view. Until then
        // each press requests another reward video, and OnAdsFinished counts it.
        if (DataModel.Instance.WatchVideoCount(curSelected) >= cfg.ads)
        {
            DataModel.Instance.SetUnlockCar(curSelected);
            UpdateUI();
            scrollRectController.OnCenter(curSelected);
            PlayUnlock();
        }
        else
        {
            Ads.ShowAds(Ads.AdsType.rewardVideo);
        }
    }

    void PlayUnlock()
    {
        unlock.Play();
        // Adds one full local y-axis turn over 1 second.
        carMgr.GetCar().transform.DORotate(new Vector3(0, 360, 0), 1, RotateMode.LocalAxisAdd);
    }

    void OnDisable()
    {
        // Stops a spin still running and makes the car upright, so closing during the unlock
        // animation leaves no leftover rotation.
        carMgr.GetCar().transform.DOKill();
        carMgr.GetCar().transform.localRotation = Quaternion.identity;
    }

    void OnAdsFinished(Ads.AdsType _type, string argType = null, double argAmount = 0)
    {
        if (_type == Ads.AdsType.rewardVideo)
        {
            // A non-null argType counts one view for the car selected at that moment. Without it,
            // only the UI is refreshed after 0.1 s.
            if (argType != null)
            {
                DataModel.Instance.WatchVideo(curSelected);
            }
            else
            {
                Invoke("UpdateUI", 0.1f);
            }
        }
    }

    /// <summary>
    /// TestWatch and TestCoin add one view or 1000 coins directly, without ads or purchases.
    /// </summary>
    public void TestWatch()
    {
        DataModel.Instance.WatchVideo(curSelected);
        UpdateUI();
    }

    public void TestCoin()
    {
        DataModel.Instance.coin += 1000;
        UpdateUI();
    }
}
