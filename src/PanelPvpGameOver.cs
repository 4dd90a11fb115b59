/*
 * PVP result screen. Show fills both players' icons, names, total and per-category scores from
 * gameMgr.pvpUsersInfo, and slides in the restart and share buttons. It then reports the outcome
 * to PvpRankServer and shows the win or lose banner. Each call reports one win or loss, so calling
 * Show twice for the same match reports it twice.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PanelPvpGameOver : MonoBehaviour
{
    public GameMgr gameMgr;
    public GameObject meNode;
    public GameObject otherNode;
    public GameObject btn_restart;
    public GameObject btn_share;
    public GameObject win;
    public GameObject lose;

    public void Show ()
    {
        gameObject.SetActive(true);

        meNode.GetComponent<Image>().sprite = gameMgr.pvpUsersInfo.me.icon;
        meNode.transform.Find("name").GetComponent<Text>().text = gameMgr.pvpUsersInfo.me.name;
        otherNode.GetComponent<Image>().sprite = gameMgr.pvpUsersInfo.other.icon;
        otherNode.transform.Find("name").GetComponent<Text>().text = gameMgr.pvpUsersInfo.other.name;

        // Children are found by name, so each player node needs children called name, score,
        // driftval, comboval, toosoonval, toolateval and missval.
        meNode.transform.Find("score").GetComponent<Text>().text = gameMgr.pvpUsersInfo.me.totalScore.ToString();
        meNode.transform.Find("driftval").GetComponent<Text>().text = "+"+gameMgr.pvpUsersInfo.me.driftScore.ToString();
        meNode.transform.Find("comboval").GetComponent<Text>().text = "+" + gameMgr.pvpUsersInfo.me.comboScore.ToString();
        // Penalties are shown as a minus sign plus the absolute value, so both -30 and 30 display
        // as -30.
        meNode.transform.Find("toosoonval").GetComponent<Text>().text = "-" + Mathf.Abs( gameMgr.pvpUsersInfo.me.toSoonScore).ToString();
        meNode.transform.Find("toolateval").GetComponent<Text>().text = "-" + Mathf.Abs( gameMgr.pvpUsersInfo.me.toLateScore).ToString();
        meNode.transform.Find("missval").GetComponent<Text>().text = "-" + Mathf.Abs( gameMgr.pvpUsersInfo.me.missScore).ToString();

        otherNode.transform.Find("score").GetComponent<Text>().text = gameMgr.pvpUsersInfo.other.totalScore.ToString();
        otherNode.transform.Find("driftval").GetComponent<Text>().text = "+" + gameMgr.pvpUsersInfo.other.driftScore.ToString();
        otherNode.transform.Find("comboval").GetComponent<Text>().text = "+" + gameMgr.pvpUsersInfo.other.comboScore.ToString();
        otherNode.transform.Find("toosoonval").GetComponent<Text>().text = "-" + Mathf.Abs(gameMgr.pvpUsersInfo.other.toSoonScore).ToString();
        otherNode.transform.Find("toolateval").GetComponent<Text>().text = "-" + Mathf.Abs(gameMgr.pvpUsersInfo.other.toLateScore).ToString();
        otherNode.transform.Find("missval").GetComponent<Text>().text = "-" + Mathf.Abs(gameMgr.pvpUsersInfo.other.missScore).ToString();

        // The buttons start 2000 units below their resting spots and rise over 3.0 and 3.2
        // seconds, so share lands just after restart.
        var pos1 = btn_restart.transform.localPosition;
        btn_restart.transform.localPosition = pos1 - new Vector3(0, 2000, 0);
        btn_restart.SetActive(true);
        btn_restart.transform.DOLocalMoveY(pos1.y, 3.0f);

        pos1 = btn_share.transform.localPosition;
        btn_share.transform.localPosition = pos1 - new Vector3(0, 2000, 0);
        btn_share.SetActive(true);
        btn_share.transform.DOLocalMoveY(pos1.y, 3.2f);

        // DontHitTie runs before IsMeWin is read, and the else branch counts any result that is
        // not a win as a loss.
        gameMgr.pvpUsersInfo.DontHitTie();
        if (gameMgr.pvpUsersInfo.IsMeWin())
        {
            PvpRankServer.Instance.Win();
            win.gameObject.SetActive(true);
            lose.gameObject.SetActive(false);
        }
        else
        {
            PvpRankServer.Instance.Loss();
            win.gameObject.SetActive(false);
            lose.gameObject.SetActive(true);
        }
    }
}
