/*
 * Lets the player pick a PVP name of up to 10 characters and an icon from gameMgr.iconList, then
 * passes both to gameMgr.SavePvpName. Show stores an optional callback and activates the panel,
 * and OnEnable resets the input and opens the icon grid. Choosing a cell hides the grid and shows
 * the chosen icon and the Save button. Save with a blank name starts the shake animation instead
 * of saving.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelPvpSetting : MonoBehaviour
{
    public GameMgr gameMgr;
    public InputField input;
    public Image icon;
    public GameObject scorllContent;
    public Button button_Save;
    public Animator animator;
    public Image ImageItemTemplete;

    public delegate void CallBack();
    private CallBack _callback;

    private int selIdx;


    public void Show(CallBack call=null)
    {
        _callback = call;
        gameObject.SetActive(true);
    }

    void OnEnable()
    {
        input.characterLimit = 10;
        input.text = string.Empty;
        icon.gameObject.SetActive(true);
        // Hides the scroll view, two levels above the content. ShowIconList, called next, shows it
        // again.
        scorllContent.transform.parent.parent.gameObject.SetActive(false);
        button_Save.gameObject.SetActive(false);
        ShowIconList();
        // Removing the listener first stops each re-enable from adding another Save call to the
        // button.
        button_Save.onClick.RemoveListener(Save);
        button_Save.onClick.AddListener(Save);
        // Turns off the shake left running by a blank save from the last time the panel was open.
        StopShakeName();
    }

    /// <summary>
    /// Missing cells are cloned from the template and laid out four per row, 150 units apart. For
    /// example, idx 5 gives row 1 and column 1, so the offset is (150, -150) and the content height
    /// becomes 300.
    /// </summary>
    Image GetImageItem(int idx)
    {
        if (idx < scorllContent.transform.childCount)
        {
            return scorllContent.transform.GetChild(idx).GetComponent<Image>();
        }
        var go = Instantiate(ImageItemTemplete);
        go.transform.SetParent(scorllContent.transform);
        var row = idx / 4;
        var column = idx % 4;
        go.transform.localPosition = ImageItemTemplete.transform.localPosition + new Vector3(150 * column, -150 * row, 0);
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        var contentRect = scorllContent.GetComponent<RectTransform>();
        var width = contentRect.sizeDelta.x;
        var height = (row + 1) * 150;
        contentRect.sizeDelta = new Vector2(width, height);
        return go;
    }


    public void ShowIconList()
    {
        button_Save.gameObject.SetActive(false);
        icon.gameObject.SetActive(false);
        scorllContent.transform.parent.parent.gameObject.SetActive(true);
        for (var i = 0; i < gameMgr.iconList.Length; i++)
        {
            var img = GetImageItem(i);
            img.sprite = gameMgr.iconList[i];
            // Each click handler needs its own copy of the index, because the for-loop variable is
            // shared by all iterations.
            var idx = i;
            // Cells are reused on every OnEnable, so the earlier listener is removed before the
            // new one is added.
            img.GetComponent<Button>().onClick.RemoveAllListeners();
            img.GetComponent<Button>().onClick.AddListener(() =>
            {
                scorllContent.transform.parent.parent.gameObject.SetActive(false);

                icon.gameObject.SetActive(true);
                icon.sprite = gameMgr.iconList[idx];
                button_Save.gameObject.SetActive(true);
                this.selIdx = idx;
            });
        }
    }

    void Save()
    {
        // Trim rejects names made only of spaces, but a valid name is saved untrimmed.
        if (input.text.Trim() == string.Empty)
        {
            ShakeName();
            input.text = string.Empty;
            return;
        }
        gameMgr.SavePvpName(input.text, selIdx);
        gameObject.SetActive(false);
        if (_callback != null)
            _callback();
    }

    void ShakeName()
    {
        // Enabling the animator plays the shake; StopShakeName disables it again.
        animator.enabled = true;
    }
    public void StopShakeName()
    {
        animator.enabled = false;
    }
}
