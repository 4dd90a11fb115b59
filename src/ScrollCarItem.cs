/*
 * Runs one car cell in the shop scroll list. Its sibling position is taken as its car index.
 * Through scrollRectController.SelectIndex it marks itself selected when centred and refreshes its
 * lock icon and tint. Tapping the selected cell plays the fire sound and then a reload sound,
 * while tapping any other cell asks the shared proxy to centre it. The sounds come from the first
 * two AudioSource components, and either may be absent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollCarItem : MonoBehaviour
{
    public ScrollRectController scrollRectController;
    /// <summary>
    /// Static, so one proxy serves every cell and must be assigned before an unselected cell is
    /// tapped.
    /// </summary>
    public static ScrollRectCenterProxy scrollRectCenterProxy;
    private int _idx;
    public bool selected;

    static Color UnselectedColor = new Color(0.5f, 0.5f, 0.5f, 1);
    public float reloadDelayTime;
    private GameObject bgImg;
    private GameObject lockImg;
    private AudioSource fireAudio;
    private AudioSource reloadAudio;
    private Image carImage;

    void Start()
    {
        // The cell order under the parent must match the car indices used by DataModel.
        _idx = transform.GetSiblingIndex();

        bgImg = transform.Find("bg").gameObject;
        lockImg = transform.Find("lock").gameObject;
        carImage = transform.Find("car").GetComponent<Image>();
        var audios = GetComponents<AudioSource>();
        if(audios.Length > 0)
        {
            fireAudio = audios[0];
        }
        if (audios.Length > 1)
        {
            reloadAudio = audios[1];
        }

        scrollRectController.SelectIndex += OnCenter;
        _UpdateView();
    }

    void OnDestroy()
    {
        // Unsubscribing stops the controller from calling a destroyed cell.
        scrollRectController.SelectIndex -= OnCenter;
    }

    private void _UpdateView()
    {
        if (DataModel.Instance.isCarUnlock(_idx))
        {
            lockImg.SetActive(false);
            carImage.color = Color.white;
        }
        else
        {
            lockImg.SetActive(true);
            // Locked cars are greyed whether or not the cell is selected.
            carImage.color = UnselectedColor;
        }
    }

    public void OnCenter(int idx)
    {
        selected = (idx == _idx);
        _UpdateView();
    }

    public void Fire()
    {
        if(fireAudio != null)
        {
            fireAudio.Play();
        }
        if(reloadAudio != null)
        {
            // Firing again restarts the reload: the current sound stops, any pending reload is
            // cancelled, and the reload is scheduled anew, or played at once when the delay is 0
            // or less.
            reloadAudio.Stop();
            CancelInvoke("_playReload");
            if(reloadDelayTime > 0)
            { 
                Invoke("_playReload", reloadDelayTime);
            }
            else
            {
                _playReload();
            }
        }
    }

    void _playReload()
    {
        reloadAudio.Play();
    }

    public void StopFire()
    {
        if (fireAudio != null)
        {
            fireAudio.Stop();
        }

        if (reloadAudio != null)
        {
            reloadAudio.Stop();
            CancelInvoke("_playReload");
        }
    }

    public void OnTouch()
    {
        if (selected)
        {
            Fire();
        }
        else
        {
            scrollRectCenterProxy.SetUpdateItemCenter(_idx);
        }
    }
}
