// Stand-in for UnityEngine.Application (the engine cannot be had here).
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Chinese = 6, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Dutch = 9, Polish = 27 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>The folder named by PERSISTENT_DATA_PATH, else a fixed folder under the user's home; made on first use.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "hexcity");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version { get; set; } = "1.0.0";
        /// <summary>-1 (the platform's default rate) at each engine start.</summary>
        public static int targetFrameRate { get; set; } = -1;
        static Application() { Engine.Resetting += () => targetFrameRate = -1; }
        public static bool isFocused => true;
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        /// <summary>The last address asked for; nothing is opened here.</summary>
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>Calls OnApplicationQuit on the active scripts, then destroys every object; the host ends when it sees StandIn.QuitRequested.</summary>
        public static void Quit()
        {
            if (StandIn.QuitRequested) return;
            StandIn.QuitRequested = true;
            Engine.Quit();
        }
    }
}
