// Stand-in for UnityEngine's PlayerPrefs (the engine cannot be had here): typed values by key, kept in the file
// "PlayerPrefs.json" in Application.persistentDataPath; read on first use after each engine start, written on each change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";

        sealed class Entry
        {
            public string type;
            public int i;
            public float f;
            public string s;
        }

        static Dictionary<string, Entry> values;
        static string loadedFrom;

        static PlayerPrefs()
        {
            Engine.Resetting += () => { values = null; loadedFrom = null; };
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, Entry> Values
        {
            get
            {
                if (values != null) return values;
                string path = FilePath;
                values = new Dictionary<string, Entry>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    try { values = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path)) ?? values; }
                    catch (JsonException e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
                }
                return values;
            }
        }

        static void Set(string key, Entry entry)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            Values[key] = entry;
            // Each change is saved to the file at once in this stub, whereas Unity keeps changes
            // in memory and writes preferences to disk only on Save or when the application quits.
            Save();
        }

        static Entry Get(string key, string type) => key != null && Values.TryGetValue(key, out Entry e) && e.type == type ? e : null;

        public static void SetInt(string key, int value) => Set(key, new Entry { type = "int", i = value });
        public static void SetFloat(string key, float value) => Set(key, new Entry { type = "float", f = value });
        public static void SetString(string key, string value) => Set(key, new Entry { type = "string", s = value ?? "" });

        /// <summary>The stored int, or the default when the key is missing or holds another type.</summary>
        public static int GetInt(string key, int defaultValue) => Get(key, "int")?.i ?? defaultValue;
        public static float GetFloat(string key, float defaultValue) => Get(key, "float")?.f ?? defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, "string")?.s ?? defaultValue;

        public static bool HasKey(string key) => key != null && Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key)) Save();
        }

        /// <summary>Writes the values to the file.</summary>
        public static void Save()
        {
            string path = loadedFrom ?? FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
