/*
 * Maps each LocaTagType value to its placeholder text, the lower-cased name in square brackets. It
 * also checks localized strings for such a placeholder.
 */
using System;
using TerraScape.Settings;

namespace TerraScape.Loca
{
    public static class LocaTagTypeExtension
    {
        static readonly string[] s_enumStringValues = GetEnumStrings();
        
        static string[] GetEnumStrings()
        {
            System.Collections.IList values = Enum.GetValues(typeof(LocaTagType));
            string[] strValues = new string[values.Count];

            for (int i = 0; i < values.Count; i++)
            {
                strValues[i] = "[" + values[i].ToString().ToLower() + "]";
            }

            return strValues;
        }

        public static string ToStringTag(this LocaTagType tag)
        {
            // Indexing by the value's integer matches the built array only while the enum values
            // run 0, 1, 2 and so on without gaps.
            return s_enumStringValues[(int)tag];
        }

        public static bool ContainsLocaTag(this string loca, LocaTagType tag)
        {
            string currentLoca = LocaDB.Get(loca, CurrentSettings.currentLanguage);
            return currentLoca.IndexOf(tag.ToStringTag()) > -1;
        }
    }
}
