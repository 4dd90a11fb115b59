// Stand-in for the cross-promotion ad icon service (BelriniaAdsMgr): plain, it only records
// whether the icon is shown.

public enum BelriniaAdsIconPosition
{
    Left,
    Right
}

public class BelriniaAdsMgr
{
    private static BelriniaAdsMgr instance;

    public static BelriniaAdsMgr Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BelriniaAdsMgr();
            }
            return instance;
        }
    }

    public bool iconShown;
    public BelriniaAdsIconPosition iconPosition;

    public void ShowIcon(BelriniaAdsIconPosition pos)
    {
        iconShown = true;
        iconPosition = pos;
    }

    public void CloseIcon()
    {
        iconShown = false;
    }
}
