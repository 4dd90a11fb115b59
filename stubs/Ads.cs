// Stand-in for the ad services (Ads): plain. Ads are "shown" at once: a reward video reports
// its reward and then its close through OnAdsFinished; an interstitial reports only its close.

public class Ads
{
    public enum AdsType
    {
        banner,
        interstitial,
        rewardVideo
    }

    public delegate void AdsFinished(AdsType type, string argType = null, double argAmount = 0);

    public static AdsFinished OnAdsFinished;

    // How many interstitials and reward videos were shown, so a host can print "ad shown".
    public static int ShownCount;

    public static void RequestAds(AdsType type)
    {
    }

    public static void ShowAds(AdsType type)
    {
        if (type == AdsType.banner)
        {
            return;
        }
        ShownCount++;
        if (type == AdsType.rewardVideo && OnAdsFinished != null)
        {
            OnAdsFinished(AdsType.rewardVideo, "coin", 1);
        }
        if (OnAdsFinished != null)
        {
            OnAdsFinished(type);
        }
    }
}
