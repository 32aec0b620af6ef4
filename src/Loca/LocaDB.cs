/*
 * Loads a semicolon-separated localization table before the first scene loads and answers lookups
 * from it. Init hands the table text to ParseCsv, which builds a map from each key to its
 * per-language strings and replaces the static locaTexts. Get then trims the key and picks the
 * requested language, then the fallback language, then the fallback text. Lookups made before a
 * table is stored find the empty map and return their fallback text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using TerraScape.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace TerraScape.Loca
{
    public class LocaDB
    {
        /// <summary>
        /// Keyed by loca key, then by language.
        /// </summary>
        static Dictionary<string, Dictionary<LocaLanguage, string>> locaTexts = new Dictionary<string, Dictionary<LocaLanguage, string>>();
        const string locaPath = "Assets/Scripts/Localization/localization.csv";

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void Init()
        {
            // Both callbacks parse the text they receive and replace the whole table, so keys
            // missing from the new text are gone after a reload.
            AddressableUtilities.AddressablesHelper.SyncLoadingTextAsset(locaPath, (x) =>
            {
                locaTexts = ParseCsv(x);
            }, 
            (x) =>
            {
                locaTexts = ParseCsv(x);
            });
        }

        private static Dictionary<string, Dictionary<LocaLanguage, string>> ParseCsv(string locaContent)
        {
            var resultDictionary = new Dictionary<string, Dictionary<LocaLanguage, string>>();
            StringBuilder stringPrinter = new StringBuilder();
            stringPrinter.Append("Localization lines read:");

            using (var textReader = new StringReader(locaContent))
            {
                // The header flag is true, so the first row is not loaded as an entry. Fields
                // split on ';', may be quoted with '"' and escaped with '\', and are trimmed on
                // both sides.
                using (var csv = new CsvReader(textReader, true, ';', '"', '\\', '\0',
                    ValueTrimmingOptions.All))
                {
                    foreach (var line in csv)
                    {
                        // Rows holding only a key and no translation are skipped.
                        if (line.Length >= 2)
                        {
                            var key = line[0];
                            var langDictionary = new Dictionary<LocaLanguage, string>();
                            stringPrinter.Append($"\n- \"{key}\": ");

                            // save all given languages in dictionary
                            for (int i = 1; i < line.Length; i++)
                            {
                                // Column position defines the language: column 1 becomes enum
                                // value 0, column 2 value 1, and so on, so the CSV columns must
                                // follow the LocaLanguage order.
                                LocaLanguage lang = (LocaLanguage) (i - 1);
                                var localization = line[i];
                                langDictionary[lang] = localization;
                                stringPrinter.Append($"\"{localization}\" ");
                            }

                            // Rows with an empty key are dropped, and a repeated key keeps the row
                            // read last.
                            if (!string.IsNullOrEmpty(key))
                            {
                                resultDictionary[key] = langDictionary;
                            }
                        }
                    }
                }
            }

            return resultDictionary;
        }

        public static string Get(string key, LocaLanguage lang)
        {
            // The untrimmed key doubles as the fallback text and English is the fallback language,
            // so an unknown key shows as its own name.
            return Get(key, lang, key, LocaLanguage.english);
        }
        
        /// <summary>Get localized text</summary>
        /// <param name="key">Loca Identifier</param>
        /// <param name="lang">Desired language</param>
        /// <param name="fallbackText">Specific fallback text if nothing available</param>
        /// <param name="fallbackLang">Specific fallback lang</param>
        /// <returns></returns>
        public static string Get(string key, LocaLanguage lang, string fallbackText,
            LocaLanguage fallbackLang = LocaLanguage.english)
        {
            if (!string.IsNullOrEmpty(key))
            {
                // remove whitespace
                key = key.Trim();
                if (locaTexts.ContainsKey(key))
                {
                    string value = "";
                    // The fallback language is tried only when the row has no field for the
                    // requested language. A present but empty cell skips it and ends in
                    // fallbackText.
                    if (locaTexts[key].ContainsKey((lang)))
                    {
                        value = locaTexts[key][lang];
                    }
                    else if (locaTexts[key].ContainsKey(fallbackLang))
                    {
                        // fallback for missing localization text
                        value = locaTexts[key][fallbackLang];
                    }

                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }

            // fallback for emtpy key
            return fallbackText;
        }
    }
}
