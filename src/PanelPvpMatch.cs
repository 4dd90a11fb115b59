/*
 * Simulated PVP matchmaking screen. StartMatch shows the local player next to a placeholder
 * opponent, and Update counts the elapsed time until a random wait runs out. Matched then picks a
 * random user from DataModel as the opponent and writes it into gameMgr.pvpUsersInfo. One second
 * later it starts the race with a random car.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPvpMatch : MonoBehaviour
{
    public GameMgr gameMgr;
    public Text time;
    public Image iconMe;
    public Image iconOther;
    public Text nameMe;
    public Text nameOther;
    public Text tile;
    public Button cancel;
    public Sprite spriteOtherDft;

    bool isMatching;
    bool isIconSetted;
    float matchTime;
    float matchTimeBegin;

    // Use this for initialization
    void Start()
    {
        int iconId = PlayerPrefs.GetInt("iconId", -1);
        if (iconId >= 0)
        {
            isIconSetted = true;
        }
        else
        {
            isIconSetted = false;
        }
    }

	public void ShowSetIcon()
	{
	}

	public void StartMatch()
	{
		gameObject.SetActive(true);

		iconMe.sprite = gameMgr.pvpUsersInfo.me.icon;
		nameMe.text = gameMgr.pvpUsersInfo.me.name;

		iconOther.sprite = spriteOtherDft;
		nameOther.text = string.Empty;

		isMatching = true;
		// Integer Random.Range excludes 13, so the wait is 3 to 12 whole seconds.
		matchTime = Random.Range(3, 13);
		matchTimeBegin = Time.time;
		time.text = string.Empty;
		tile.text = "Matching...";

        cancel.gameObject.SetActive(true);
	}

	void Update ()
	{

		if (isMatching)
		{
			// Elapsed time is measured from the start stamp, so 75.4 seconds shows 01:15.
			int sec = (int)Mathf.Floor(Time.time - matchTimeBegin);
			time.text = string.Format("{0:D2}:{1:D2}", sec/60, sec%60);

			matchTime -= Time.deltaTime;

            // While offline the wait keeps running below zero, and matching completes on the first
            // frame the network returns.
            if (matchTime < 0 && Application.internetReachability != NetworkReachability.NotReachable) //模拟 匹配成功
            {
				Matched();
			}
		}
	}

	void Matched()
	{
		isMatching = false;
		SetOtherInfo();

        iconOther.gameObject.SetActive(true);
        nameOther.gameObject.SetActive(true);

        cancel.gameObject.SetActive(false);
		tile.text = "Matched";
		Invoke("StartRun", 1f);
	}

	void StartRun()
	{
		gameMgr.ChangeCar(Random.Range(0, gameMgr.carDataList.Length), true);
		gameMgr.StartPvp();
		gameObject.SetActive(false);
	}

	void SetOtherInfo()
	{
        int allUserCount = DataModel.Instance.allUsers.Keys.Count;
        int randomUserIndex = Random.Range(0, allUserCount);
        // Indexes allUsers with a random int from 0 to count - 1, which assumes its keys run over
        // exactly that range.
        UserCfg otherUser = DataModel.Instance.allUsers[randomUserIndex];

        // The user's icon number is one-based, so icon 1 uses iconList[0].
        iconOther.sprite = gameMgr.iconList[otherUser.icon-1];
        nameOther.text = otherUser.name;

        gameMgr.pvpUsersInfo.other.icon = iconOther.sprite;
        gameMgr.pvpUsersInfo.other.name = otherUser.name;
    }
}
