/*
 * Shows a notice of the player's new rank, with an up or a down badge carrying the size of the
 * change. Up and Down fill the same fields, make their own badge the only visible one, and
 * schedule Show after delayShow seconds. Both return early and change nothing when the player has
 * no icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPvpRankChange : MonoBehaviour
{
    public GameMgr gameMgr;
    public GameObject up;
    public GameObject down;
    public RawImage icon;
    public Text rank;
    public Text name;

    public void Up(int rankVal, int offset, float delayShow = 0)
    {
        if (gameMgr.pvpUsersInfo.me.icon == null)
            return;
        name.text = gameMgr.pvpUsersInfo.me.name;
        

        icon.texture = gameMgr.pvpUsersInfo.me.icon.texture;
        rank.text = rankVal.ToString();
        up.transform.GetChild(0).GetComponent<Text>().text = offset.ToString();
        up.SetActive(true);
        down.SetActive(false);

        // Drops any Show still pending from an earlier call, so that only the latest call's delay
        // decides when the panel appears.
        CancelInvoke();
        Invoke("Show", delayShow);
    }

    public void Down(int rankVal, int offset, float delayShow = 0)
    {
        if (gameMgr.pvpUsersInfo.me.icon == null)
            return;
        name.text = gameMgr.pvpUsersInfo.me.name;

        icon.texture = gameMgr.pvpUsersInfo.me.icon.texture;
        rank.text = rankVal.ToString();
        down.transform.GetChild(0).GetComponent<Text>().text = offset.ToString();
        up.SetActive(false);
        down.SetActive(true);


        CancelInvoke();
        Invoke("Show", delayShow);
    }

    void Show()
    {
        gameObject.SetActive(true);
    }
}
