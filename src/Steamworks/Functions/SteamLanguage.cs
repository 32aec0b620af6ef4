/*
 * Reads the Steam client's UI language and maps it to the game's LocaLanguage. The result is
 * cached in a static field when the component is enabled while Steam is initialised.
 */
using Steamworks;
using TerraScape.Settings;
using UnityEngine;

namespace Steamworks.Functions
{
    public class SteamLanguage : MonoBehaviour
    {
        /// <summary>
        /// Null means no Steam language has been read yet.
        /// </summary>
        public static LocaLanguage? steamLanguage;

        private void OnEnable()
        {
            if (Terrascape.Steamworks.SteamManager.Initialized && Terrascape.Steamworks.SteamManager.IsSteamProject)
            {
                steamLanguage = ConvertFromSteamLanguage();
            }
        }

        public static LocaLanguage ConvertFromSteamLanguage()
        {
            string langauge = SteamUtils.GetSteamUILanguage();

            switch (langauge)
            {
                case "english":
                    return LocaLanguage.english;
                case "german":
                    return LocaLanguage.german;
                case "french":
                    return LocaLanguage.french;
                case "italian":
                    return LocaLanguage.italian;
                case "spanish":
                    // Steam's generic Spanish and Portuguese codes map to the Spain and Brazil
                    // variants.
                    return LocaLanguage.spanishspain;
                case "portuguese":
                    return LocaLanguage.portuguesebrazil;
                case "dutch":
                    return LocaLanguage.dutch;
                case "polish":
                    return LocaLanguage.polish;
                case "russian":
                    return LocaLanguage.russian;
                case "japanese":
                    return LocaLanguage.japanese;
                case "koreana":
                    return LocaLanguage.korean;
                case "schinese":
                // Both Chinese codes share the simplified variant.
                case "tchinese":
                    return LocaLanguage.chinesesimple;
            }

            // Any code not listed above falls back to english.
            return LocaLanguage.english;
        }
    }
}
