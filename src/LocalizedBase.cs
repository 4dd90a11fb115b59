using UnityEngine;

namespace BelriniaEA
{
    /// <summary>
    /// A label that Localization fills under languageId; each kind overrides the setter it shows.
    /// </summary>
    public class LocalizedBase : MonoBehaviour
    {
        public string languageId;

        public virtual void SetText(string str)
        {
        }

        public virtual void SetImage(Sprite sprite)
        {
        }
    }
}
