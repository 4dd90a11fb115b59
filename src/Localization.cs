/*
 * Builds one shared instance on first use of Instance, which reads the whole language config once
 * and indexes each row by its id attribute. GetText picks the attribute named after the current
 * language and falls back to the English one; GetImage does the same with sprite paths. Labels put
 * themselves in a table by id, and ChangeLanguage walks that table to push the new language's text
 * and sprite to each of them.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace BelriniaEA
{
    /// <summary>
    /// Texts and sprites by languageId for the current language (the device's at start), with
    /// English where one is missing. Texts come from Config/language, one attribute per language;
    /// sprites from Localization/LANGUAGE/languageId. ChangeLanguage hands every registered label
    /// its new text and sprite.
    /// </summary>
    public class Localization
    {
        private static Localization _instance;
        public static Localization Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Localization();
                }
                return _instance;
            }
        }

        private readonly Dictionary<string, XmlElement> texts = new Dictionary<string, XmlElement>();
        private readonly Dictionary<string, LocalizedBase> labels = new Dictionary<string, LocalizedBase>();

        public SystemLanguage language { get; private set; }

        private Localization()
        {
            language = Application.systemLanguage;
            TextAsset configText = Resources.Load<TextAsset>("Config/language");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(configText.text);
            foreach (XmlElement node in doc.SelectSingleNode("root").ChildNodes)
            {
                // If two rows share an id, the later row replaces the earlier one.
                texts[node.GetAttribute("id")] = node;
            }
        }

        public void Register(string languageId, LocalizedBase label)
        {
            // Only one label is kept per id. A second label registered under the same id replaces
            // the first, so only the second gets ChangeLanguage updates, and UnRegister with that
            // id removes it whichever label calls.
            labels[languageId] = label;
        }

        public void UnRegister(string languageId)
        {
            labels.Remove(languageId);
        }

        public string GetText(string languageId)
        {
            XmlElement node;
            if (!texts.TryGetValue(languageId, out node))
            {
                // An unknown id gives an empty string with no English fallback, unlike a known id
                // whose attribute is missing.
                return string.Empty;
            }
            string text = node.GetAttribute(language.ToString());
            // GetAttribute returns an empty string for a missing attribute. The English fallback
            // goes back without Arabic shaping, since only the current language's text is passed
            // to the shaper.
            if (text == string.Empty)
            {
                return node.GetAttribute(SystemLanguage.English.ToString());
            }
            return language == SystemLanguage.Arabic ? SolroVex.Localization.LocalizedArabicText(text) : text;
        }

        public Sprite GetImage(string languageId)
        {
            Sprite sprite = Resources.Load<Sprite>("Localization/" + language + "/" + languageId);
            if (sprite == null)
            {
                // This can still be null when neither folder holds a sprite with that id, and
                // callers get that null.
                sprite = Resources.Load<Sprite>("Localization/" + SystemLanguage.English + "/" + languageId);
            }
            return sprite;
        }

        public void ChangeLanguage(SystemLanguage lang)
        {
            language = lang;
            // Iterates over a copy, so a SetText or SetImage override that registers or
            // unregisters labels does not change the dictionary while it is being enumerated.
            foreach (var label in new List<KeyValuePair<string, LocalizedBase>>(labels))
            {
                label.Value.SetText(GetText(label.Key));
                label.Value.SetImage(GetImage(label.Key));
            }
        }
    }
}
