using BelriniaEA;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// TextMesh label that registers with Localization and refreshes its text whenever it is enabled.
/// </summary>
public class LocalizedText3D : LocalizedBase
{

    TextMesh text;

    // Use this for initialization
    void Awake()
    {
        text = GetComponent<TextMesh>();
        Localization.Instance.Register(languageId, this);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    //实例化出来之后被调用
    void OnEnable()
    {
        // Re-reads on every enable, so a language changed while inactive is picked up.
        text.text = Localization.Instance.GetText(languageId);
    }

    public override void SetText(string str)
    {
        text.text = str;
    }

    void OnDestroy()
    {
        // Unregisters on destroy so the language switch no longer calls into a destroyed
        // component.
        Localization.Instance.UnRegister(languageId);
    }
}
