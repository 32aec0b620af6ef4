/*
 * Maps the operating system language reported by Unity to the game's LocaLanguage. CurrentSettings
 * uses the result as the default when neither a stored language nor a Steam language is available.
 */
using TerraScape;
using UnityEngine;

namespace TerraScape.Settings
{
    public static class LanguageSettings
    {
        public static LocaLanguage ConvertFromSystemLanguage()
        {
            // This is the operating system's language, not a stored player choice.
            SystemLanguage systemLanguage = Application.systemLanguage;
            switch (systemLanguage)
            {
                case SystemLanguage.English:
                    return LocaLanguage.english;
                case SystemLanguage.German:
                    return LocaLanguage.german;
                case SystemLanguage.French:
                    return LocaLanguage.french;
                case SystemLanguage.Italian:
                    return LocaLanguage.italian;
                // Regional variants are fixed: any Spanish maps to spanishspain.
                case SystemLanguage.Spanish:
                    return LocaLanguage.spanishspain;
                // Likewise any Portuguese maps to portuguesebrazil.
                case SystemLanguage.Portuguese:
                    return LocaLanguage.portuguesebrazil;
                case SystemLanguage.Dutch:
                    return LocaLanguage.dutch;
                case SystemLanguage.Polish:
                    return LocaLanguage.polish;
                case SystemLanguage.Russian:
                    return LocaLanguage.russian;
                case SystemLanguage.Japanese:
                    return LocaLanguage.japanese;
                case SystemLanguage.Korean:
                    return LocaLanguage.korean;
                // All three Chinese values, Traditional included, map to chinesesimple.
                case SystemLanguage.Chinese:
                    return LocaLanguage.chinesesimple;
                case SystemLanguage.ChineseSimplified:
                    return LocaLanguage.chinesesimple;
                case SystemLanguage.ChineseTraditional:
                    return LocaLanguage.chinesesimple;
                // Every other language, including Unknown, falls back to english.
                default:
                    return LocaLanguage.english;
            }
        }
    }   
}
