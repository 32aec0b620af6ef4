// Stand-in for UnityEngine's Screen, Resolution, FullScreenMode, Cursor and QualitySettings (the engine cannot be had
// here): they keep the state the game sets; there is no window. The screen starts at 1920x1080 (60 Hz) in a full screen
// window, and later as the last run left it: as the engine does, its size and mode are kept in PlayerPrefs.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution : IEquatable<Resolution>
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public bool Equals(Resolution other) => width == other.width && height == other.height && refreshRate == other.refreshRate;
        public override bool Equals(object obj) => obj is Resolution r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(width, height, refreshRate);
    }

    public static class Screen
    {
        const int refresh = 60;

        /// <summary>The modes the (imagined) display offers, smallest first.</summary>
        static readonly (int w, int h)[] displayModes = { (800, 600), (1024, 768), (1280, 720), (1366, 768), (1600, 900), (1920, 1080) };

        const string widthKey = "Screenmanager Resolution Width", heightKey = "Screenmanager Resolution Height", modeKey = "Screenmanager Fullscreen mode";

        static int w, h;
        static FullScreenMode mode;
        static bool restored;

        static Screen()
        {
            Engine.Resetting += () => restored = false;
        }

        /// <summary>On first use after an engine start: the size and mode the last run kept.</summary>
        static void Restore()
        {
            if (restored) return;
            restored = true;
            w = PlayerPrefs.GetInt(widthKey, 1920);
            h = PlayerPrefs.GetInt(heightKey, 1080);
            mode = (FullScreenMode)PlayerPrefs.GetInt(modeKey, (int)FullScreenMode.FullScreenWindow);
        }

        static void Keep(int width, int height, FullScreenMode fullscreenMode)
        {
            Restore();
            w = width;
            h = height;
            mode = fullscreenMode;
            PlayerPrefs.SetInt(widthKey, w);
            PlayerPrefs.SetInt(heightKey, h);
            PlayerPrefs.SetInt(modeKey, (int)mode);
        }

        public static int width { get { Restore(); return w; } }
        public static int height { get { Restore(); return h; } }

        public static FullScreenMode fullScreenMode { get { Restore(); return mode; } set => Keep(width, height, value); }

        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = refresh };

        public static Resolution[] resolutions
        {
            get
            {
                var result = new Resolution[displayModes.Length];
                for (int i = 0; i < result.Length; i++) result[i] = new Resolution { width = displayModes[i].w, height = displayModes[i].h, refreshRate = refresh };
                return result;
            }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            if (width <= 0 || height <= 0) return;
            Keep(width, height, fullscreenMode);
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        static Cursor() { Engine.Resetting += () => { lockState = CursorLockMode.None; visible = true; }; }

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        const int defaultLevel = 5;
        static int level = defaultLevel;

        static QualitySettings() { Engine.Resetting += () => { level = defaultLevel; vSyncCount = 1; }; }

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        /// <summary>Levels outside the table are ignored, as the engine does.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= levelNames.Length) return;
            level = index;
        }
    }
}
