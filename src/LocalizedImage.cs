/*
 * Shows a localized sprite on the attached UI Image. It registers its languageId with Localization
 * on wake, pulls the current sprite when enabled, takes pushed sprites through SetImage, and
 * unregisters on destroy.
 */
using BelriniaEA;
using UnityEngine;
using UnityEngine.UI;


public class LocalizedImage : LocalizedBase
{
    Image img;
    public bool setNativeSize = true;

    // Use this for initialization
    void Awake()
    {
        img = GetComponent<Image>();

        Localization.Instance.Register(languageId, this);
    }

    public override void SetImage(Sprite sprite)
    {
        // A null sprite leaves the Image untouched, so a missing entry keeps whatever sprite it
        // already had.
        if (sprite == null) {
            return;
        }

        img.sprite = sprite;

        if (setNativeSize) {
            img.SetNativeSize();
        }
    }

    //实例化出来之后被调用
    void OnEnable()
    {
        Sprite sp = BelriniaEA.Localization.Instance.GetImage(languageId);
        if (sp == null) {
            return;
        }

        img.sprite = sp;
        
        if (setNativeSize) {
            img.SetNativeSize();
        }
    }

    //当自己主动销毁，或者被新场景切换时刻，此方法会被调用。
    void OnDestroy()
    {
        Localization.Instance.UnRegister(languageId);
    }
}
