using UnityEngine;

/// <summary>
/// Centres the car list on one item and tells the listeners which item is now in the centre.
/// </summary>
public class ScrollRectController : MonoBehaviour
{
    public RectTransform content;

    public delegate void D_SelectIndex(int idx);
    public event D_SelectIndex SelectIndex;

    public void OnCenter(int idx)
    {
        var item = content.GetChild(idx);
        content.localPosition = new Vector3(-item.localPosition.x, content.localPosition.y, content.localPosition.z);
        if (SelectIndex != null)
        {
            SelectIndex(idx);
        }
    }
}
