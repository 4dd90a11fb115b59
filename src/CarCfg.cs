/// <summary>
/// Plain data records: ReadCarCfg in DataModel fills CarCfg and ReadUserCfg fills UserCfg.
/// </summary>
public class CarCfg
{
    public int id;
    public int life;
    public int coin;
    public int ads;
    public float speed;
}

public class UserCfg
{
    public int id;
    public string name;
    public int icon;
    public int score;
}
