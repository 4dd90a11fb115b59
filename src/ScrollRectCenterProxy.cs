using UnityEngine;

/// <summary>
/// Lets the car items ask for a centre without holding the controller: it makes itself the
/// items' shared proxy when it wakes.
/// </summary>
public class ScrollRectCenterProxy : MonoBehaviour
{
    public ScrollRectController scrollRectController;

    void Awake()
    {
        ScrollCarItem.scrollRectCenterProxy = this;
    }

    public void SetUpdateItemCenter(int idx)
    {
        scrollRectController.OnCenter(idx);
    }
}
