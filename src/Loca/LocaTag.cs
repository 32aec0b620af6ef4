using System;
using UnityEngine;
using TerraScape.Settings;
using TerraScape.Loca;

namespace TerraScape.Loca
{
    /// <summary>
    /// Localization Tag
    /// </summary>
    [Serializable]
    public class LocaTag
    {
        public string locaID;
        public LocaTagType locaTagType;
        public Color color;

        /// <summary>
        /// Nesting tags use the key itself in brackets; other types use their lower-case enum name
        /// in brackets.
        /// </summary>
        protected string GetReplaceTag
        {
            get
            {
                if (locaTagType == LocaTagType.Nesting)
                {
                    return "[" + locaID + "]";
                }
                else
                {
                    return locaTagType.ToStringTag();
                }
            }
        }

        /// <summary>
        /// Returns a text with replaced tags with localized texts
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public virtual string ProcessText(string text)
        {
            // NONE tags leave the text unchanged in the base class.
            if (locaTagType == LocaTagType.NONE)
            {
                return text;
            }

            string replaceText = GetReplaceText();
            // Replaces every occurrence of the tag.
            return text.Replace(GetReplaceTag, replaceText);
        }

        protected string GetReplaceText()
        {
            return LocaDB.Get(this.locaID, CurrentSettings.currentLanguage);
        }
    }
}
