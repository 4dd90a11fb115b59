/*
 * Keeps the player's saved state (coins, scores, PvP tries, audio and gift flags, unlocked cars
 * and video counts) in a lazily created singleton backed by PlayerPrefs. The constructor loads
 * every value, refills the PvP tries when an hour or more has passed since the last launch, and
 * saves at once. Instance then reads the user list from an XML resource. Setters such as coin
 * write the field and call Saving, which rewrites every key. Car configs are read from XML on the
 * first GetCarCfg call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public class DataModel {


    protected int _pvpPlayedTimes;
    protected string _lastLoginTime;
    protected int _pvpTotalLeftTimes;
    protected int _pvpFreeLeftTimes;
    protected string _playerName = string.Empty;
    protected int _playerIcon = -1;
    protected int _coin;
    protected int _curScore;
    protected int _max_Score;
    protected bool _audio_on = true;
    protected bool _giftShow;
    /// <summary>
    /// Unlocked car ids; the constructor makes sure it holds at least car 0.
    /// </summary>
    protected List<int> _unlockCar = new List<int>();
    protected Dictionary<int, CarCfg> _carCfg = new Dictionary<int, CarCfg>();

    protected bool hasLoadCarCfg = false;
    /// <summary>
    /// Ten slots until ReadCarCfg resizes it to the car count; indexed by the id given to
    /// WatchVideo and WatchVideoCount.
    /// </summary>
    protected int[] _watch_video_count = new int[10];
    public Dictionary<int, UserCfg> allUsers = new Dictionary<int, UserCfg>();

    /// <summary>
    /// Protected, so code outside the class and its subclasses gets the object through Instance.
    /// </summary>
    protected DataModel() {
        _lastLoginTime = PlayerPrefs.GetString("lastLoginTime", string.Empty);
        _pvpFreeLeftTimes = PlayerPrefs.GetInt("pvpFreeLeftTimes", 0);
        _pvpTotalLeftTimes = PlayerPrefs.GetInt("pvpTotalLeftTimes", 0);
        _playerName = PlayerPrefs.GetString("playerName", string.Empty);
        _playerIcon = PlayerPrefs.GetInt("playerIcon", -1);
        _pvpPlayedTimes = PlayerPrefs.GetInt("pvpPlayedTimes", 0);
        _coin = PlayerPrefs.GetInt("coin", 0);
        _max_Score = PlayerPrefs.GetInt("maxScore", 0);
        int audio = PlayerPrefs.GetInt("music", 1);
        _audio_on = audio == 0 ? false : true;
        int gift = PlayerPrefs.GetInt("gift", 0);
        _giftShow = gift == 0 ? false : true;

        // Stored as ids joined by underscores, so "0_2_5" gives 0, 2 and 5; an empty string splits
        // into one empty piece, which TryParse skips.
        string unlockcars = PlayerPrefs.GetString("unlockcars", string.Empty);
        string[] strs = unlockcars.Split('_');
        int id = 0;
        for (int i = 0; i < strs.Length; i++)
        {
            if (Int32.TryParse(strs[i], out id))
            {
                _unlockCar.Add(id);
            }
        }
		// With nothing stored, car 0 starts unlocked, so a fresh install has one car.
		if (_unlockCar.Count == 0) {
			_unlockCar.Add (0);
		}
        for (int i=0;i<_watch_video_count.Length;i++)
        {
            // One key per slot, so slot 3 reads videoCount3.
            _watch_video_count[i] = PlayerPrefs.GetInt("videoCount" + i, 0);
        }
        DateTime now = DateTime.Now;

        {
            if (_lastLoginTime != string.Empty)
            {
                // DateTime.Parse throws if the stored string isn't a readable date.
                DateTime origt = DateTime.Parse(_lastLoginTime, CultureInfo.InvariantCulture);
                double totalHour = (now - origt).TotalHours;
                // If the last launch was at 10:00 and now is 11:00, that is 1.0 hours, so the
                // tries refill to 3 free out of 10 total; unused tries are replaced, not added to.
                if (totalHour >= 1)
                {
                    _pvpFreeLeftTimes = 3;
                    _pvpTotalLeftTimes = 10;
                }
            }
            else
            {
                // No stored time means a first launch, which gets the same starting tries.
                _pvpFreeLeftTimes = 3;
                _pvpTotalLeftTimes = 10;
            }
            // Every launch overwrites the login time, so the hour counts from the latest launch:
            // 10:00, 10:30, 11:20 gives no reset, since only 50 minutes passed since 10:30. It is
            // written and read in the invariant culture, so a change of the device's culture
            // between launches reads it the same.
            _lastLoginTime = now.ToString(CultureInfo.InvariantCulture);
        }
        //保存当前登录时间
        Saving();
    }


    #region getset

    protected static DataModel _instance = null;


    /// <summary>
    /// ReadUserCfg runs once, right after construction, so allUsers is filled before any caller
    /// sees the instance.
    /// </summary>
    public static DataModel Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataModel();
                _instance.ReadUserCfg();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Name and icon setters don't call Saving; the values reach PlayerPrefs only on the next save
    /// made by another member.
    /// </summary>
    public string playerName
    {
        get { return _playerName; }
        set { _playerName = value; }
    }
    public int playerIcon
    {
        get { return _playerIcon; }
        set { _playerIcon = value; }
    }

    public int pvpPlayedTimes
    {
        get { return _pvpPlayedTimes; }
        set { _pvpPlayedTimes = value;Saving(); }
    }
    public int pvpTotalLeftTimes
    {
        get { return _pvpTotalLeftTimes; }
        set { _pvpTotalLeftTimes = value; Saving(); }
    }
     public int pvpFreeLeftTimes
    {
        get { return _pvpFreeLeftTimes; }
        set { _pvpFreeLeftTimes = value; Saving(); }
    }


    public int coin
    {
        get { return _coin; }
        set { _coin = value; Saving(); }
    }

    public int curScore
    {
        get { return _curScore; }
        set
        {
            _curScore = value;
            // A new best goes through the maxScore setter, which saves; with max 120, a score of
            // 150 saves 150, while a score of 90 stays in memory only.
            if (_curScore > _max_Score)
            {
                maxScore = _curScore;
            }
            //需要保存最大值
        }
    }

    public int maxScore
    {
        get { return _max_Score; }
        set { _max_Score = value; Saving(); }
    }

    public bool isAudioOn
    {
        get { return _audio_on; }
        set { _audio_on = value; Saving(); }
    }

    public bool isGiftShow
    {
        get { return _giftShow; }
        set { _giftShow = value; Saving(); }
    }

    #endregion
   
    public void SetUnlockCar(int carId)
    {
        // A duplicate id returns early, so each id is stored once and no save happens.
        if (_unlockCar.Contains(carId)) return;
        _unlockCar.Add(carId);
        Saving();
    }

    public bool isCarUnlock(int carId)
    {
        return _unlockCar.Contains(carId);
    }

    public CarCfg GetCarCfg(int id)
    {
        // Loads the XML on first use; an id missing from the file throws KeyNotFoundException from
        // the dictionary indexer.
        if (!hasLoadCarCfg)
        {
            ReadCarCfg();
        }
        return _carCfg[id];
    }

    public int WatchVideoCount(int id)
    {
        // An id outside the array throws IndexOutOfRangeException.
        return _watch_video_count[id];
    }

    public void WatchVideo(int id)
    {
        // Not saved here; the new count reaches PlayerPrefs only with the next Saving call.
        _watch_video_count[id]++;
    }

    /// <summary>
    /// Writes every key and then flushes with PlayerPrefs.Save, so each setter call that saves
    /// costs a full write.
    /// </summary>
    public void Saving()
    {
        PlayerPrefs.SetString("lastLoginTime", _lastLoginTime);
        PlayerPrefs.SetInt("pvpFreeLeftTimes", _pvpFreeLeftTimes);
        PlayerPrefs.SetInt("pvpTotalLeftTimes", _pvpTotalLeftTimes);
        PlayerPrefs.SetString("playerName", _playerName);
        PlayerPrefs.SetInt("playerIcon", _playerIcon);
        PlayerPrefs.SetInt("pvpPlayedTimes", _pvpPlayedTimes);
        PlayerPrefs.SetInt("coin", _coin);
        PlayerPrefs.SetInt("maxScore", _max_Score);
        PlayerPrefs.SetInt("music", _audio_on?1:0);
        PlayerPrefs.SetInt("gift", _giftShow ? 1 : 0);
        string unlockCars = string.Empty;

        // Joins the ids with underscores, so [0, 3, 7] gives "0_3_7", the format the constructor
        // splits.
        for (int i=0;i<_unlockCar.Count;i++)
        {
            if (i > 0) unlockCars+="_";
            unlockCars+=_unlockCar[i];
        }
        PlayerPrefs.SetString("unlockcars", unlockCars);

        for (int i = 0; i < _watch_video_count.Length; i++)
        {
            PlayerPrefs.SetInt("videoCount"+i, _watch_video_count[i]);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads Resources/Config/car as XML; each child of root is an element whose id, life, coin,
    /// ads and speed attributes fill one CarCfg.
    /// </summary>
    private void ReadCarCfg()
    {
        TextAsset configText = Resources.Load<TextAsset>("Config/car");
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(configText.text);
        XmlNode root = doc.SelectSingleNode("root");
        XmlNodeList nodelist = root.ChildNodes;
        // After this, valid video ids are 0 to car count minus 1, keeping the counts read at start.
        Array.Resize(ref _watch_video_count, nodelist.Count);
        foreach (XmlElement node in nodelist)
        {
            CarCfg cfg = new CarCfg();
            cfg.id = int.Parse(node.GetAttribute("id"));
            cfg.life = int.Parse(node.GetAttribute("life"));
            cfg.coin = int.Parse(node.GetAttribute("coin"));
            cfg.ads = int.Parse(node.GetAttribute("ads"));
            cfg.speed = float.Parse(node.GetAttribute("speed"));

            // A duplicate id throws ArgumentException from Dictionary.Add.
            _carCfg.Add(cfg.id, cfg);
        }
        doc = null;

        Resources.UnloadAsset(configText);

        hasLoadCarCfg = true;
    }

    /// <summary>
    /// Reads Resources/Config/user; each user's id is its position under root, starting at 0, not
    /// an attribute.
    /// </summary>
    private void ReadUserCfg()
    {
        TextAsset configText = Resources.Load<TextAsset>("Config/user");
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(configText.text);
        XmlNode root = doc.SelectSingleNode("root");
        XmlNodeList nodelist = root.ChildNodes;

        int idx = 0;
        foreach (XmlElement node in nodelist)
        {
            UserCfg user = new UserCfg();
            user.id = idx;
            int arabic = int.Parse(node.GetAttribute("Arabic"));
            string _name = node.GetAttribute("name");
            // Arabic="0" keeps the name as written; any other number passes it through
            // SolroVex.Localization.LocalizedArabicText.
            if (arabic == 0)
            {
                user.name = _name;
            }
            else
            {
                user.name = SolroVex.Localization.LocalizedArabicText(_name);
            }
            user.icon = int.Parse(node.GetAttribute("icon"));
            // Each user's score starts at zero.
            user.score = 0;
            allUsers.Add(user.id, user);
            idx++;
        }
        doc = null;

        Resources.UnloadAsset(configText);
    }

    /// <summary>
    /// Does nothing when no tries are left; otherwise a free try is spent first if any remain, and
    /// every use lowers the total. With free 1 and total 4 it becomes free 0 and total 3; the next
    /// use gives free 0 and total 2.
    /// </summary>
    public void UsePvpTimes()
    {
        if (_pvpTotalLeftTimes <= 0)
            return;
        if (_pvpFreeLeftTimes > 0)
            _pvpFreeLeftTimes--;
        _pvpTotalLeftTimes--;
        Saving();
    }
}
