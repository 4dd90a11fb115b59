/*
 * Shows the PVP leaderboard panel. ShowRank takes the shared RankData from PvpRankServer, fills
 * the player's own name, icon and rank row, activates the panel and resets the row counter.
 * FixedUpdate then fills one list row per physics step until RankMAxNum rows are done, so the list
 * builds up over several frames rather than all at once. Rows are existing children of the scroll
 * content, reused by index, or clones of the first row's template, and the content height grows
 * with each row.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPvpRank : MonoBehaviour
{
    public GameMgr gameMgr;
    public GameObject scorellContent;
    public GameObject scorellItem0;
    public RawImage icon;
    public Text nameStr;
    public Text scoreStr;
    public Text rankStr;
    public Color color1;
    public Color color2;
    public Sprite rank1;
    public Sprite rank2;
    public Sprite rank3;


    RankData rankData;
    int refushIdx;

    /// <summary>
    /// Children that already exist are reactivated and keep their earlier position. A new index 0
    /// uses the template object itself, so the template becomes the first row. Later indices are
    /// clones placed 100 units lower per index on y, keeping the template's x.
    /// </summary>
    private GameObject GetItem(int idx, float x)
    {
        GameObject go;
        if (idx < scorellContent.transform.childCount)
        {
            go = scorellContent.transform.GetChild(idx).gameObject;
            go.gameObject.SetActive(true);
            return go;
        }
        if (idx == 0)
            go = scorellItem0;
        else
            go = Instantiate(scorellItem0);
        go.transform.SetParent(scorellContent.transform);
#pragma warning disable CS0618 // Type or member is obsolete
        go.transform.localPosition = new Vector3(go.transform.localPosition.x, idx * -100);
#pragma warning restore CS0618 // Type or member is obsolete
        go.transform.localScale = Vector3.one;
        go.gameObject.SetActive(true);
        return go;
    }


    void FixedUpdate()
    {
        // Indexes rankData.RankList directly by refushIdx, so the list needs at least RankMAxNum
        // entries for the loop to finish.
        if (refushIdx < PvpRankServer.RankMAxNum)
        {
            var x = scorellItem0.GetComponent<RectTransform>().sizeDelta.x / 2;
            var go = GetItem(refushIdx, x);

            var rank = go.transform.Find("rank").GetComponent<Text>();
            var pName = go.transform.Find("name").GetComponent<Text>();
            var pIcon = go.transform.Find("icon").GetComponent<RawImage>();
            pName.text = rankData.RankList[refushIdx].name;
            // RankInfo.icon is used as a direct index into gameMgr.iconList.
            pIcon.texture = gameMgr.iconList[rankData.RankList[refushIdx].icon].texture;
            // The first three places get a medal sprite and an empty rank label; only the first
            // two also get special name colours.
            if (refushIdx == 0)
            {
                pName.color = color1;
                rank.text = string.Empty;
                rank.transform.GetChild(0).GetComponent<Image>().sprite = rank1;
            }
            else if (refushIdx == 1)
            {
                pName.color = color2;
                rank.text = string.Empty;
                rank.transform.GetChild(0).GetComponent<Image>().sprite = rank2;
            }
            else
            {
                pName.color = Color.white;
                if (refushIdx == 2)
                {
                    rank.text = string.Empty;
                    rank.transform.GetChild(0).GetComponent<Image>().sprite = rank3;
                }
                    
                else
                {
                    // From fourth place on, the number is 1-based: refushIdx 3 shows "4", and the
                    // medal child is hidden.
                    rank.text = (refushIdx + 1).ToString();
                    rank.transform.GetChild(0).gameObject.SetActive(false);
                }
                   
            }

            var contentRect = scorellContent.GetComponent<RectTransform>();
            var width = contentRect.sizeDelta.x;
            // Keeps the scroll area just tall enough for the rows placed so far: after row index 9
            // the content is 1000 tall, matching the 100-unit spacing in GetItem.
            var height = (refushIdx + 1) * 100;
            contentRect.sizeDelta = new Vector2(width, height);
            refushIdx++;
        }
    }


    public void ShowRank()
    {
        rankData = PvpRankServer.Instance.rankData;
        // Without rank data the panel stays hidden and the counter is not reset.
        if (rankData == null)
            return;
        if (gameMgr.pvpUsersInfo.me.icon != null)
            icon.texture = gameMgr.pvpUsersInfo.me.icon.texture;
        nameStr.text = gameMgr.pvpUsersInfo.me.name;
        scoreStr.text = string.Empty;
        // Ranks above 1000 are not shown exactly; 1001 displays as "1000+".
        if (PvpRankServer.Instance.rankData.rank <= 1000)
            rankStr.text = PvpRankServer.Instance.rankData.rank.ToString();
        else
            rankStr.text = "1000+";
        gameObject.SetActive(true);
        // Restarting at 0 makes FixedUpdate refill every row from the top each time the panel is
        // shown.
        refushIdx = 0;
    }
}
