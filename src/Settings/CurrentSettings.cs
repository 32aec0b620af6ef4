/*
 * Keeps the player's settings in PlayerPrefs and mirrors many of them in static cached properties.
 * Read methods fetch a stored value, falling back to GameSettings defaults or the engine's current
 * state, and most of them refresh the matching cache. Most toggle and slider Set methods compare
 * against the cache, then write PlayerPrefs and raise a change event only on a difference. On/off
 * settings are stored as ints normalized to 0 or 1. ApplyAllCurrentSettings loads everything at
 * startup and pushes the volumes into an AudioMixer, and the frame-rate setters call back into
 * GraphicSettings.
 */
using System;
using TerraScape;
using UnityEngine;
using UnityEngine.Audio;

namespace TerraScape.Settings
{
    public static class CurrentSettings
    {
        /// <summary>
        /// Raised by SetLanguage only on a real change, and by ApplyLanguage every time it is
        /// called.
        /// </summary>
        public static Action languageChangeEvent;
        /// <summary>
        /// Shared by edge scrolling, map grab and cursor locking; SetCursorLocked applies the lock
        /// itself when nothing subscribes.
        /// </summary>
        public static Action cursorBehaviourChangeEvent;
        /// <summary>
        /// Raised by SetAutosaveEnabled when the normalized value differs from the cache.
        /// </summary>
        public static Action autosaveEnabledhangeEvent;

        static bool _isPaused = false;
        public static bool isPaused
        {
            get
            {
                return _isPaused;
            }
            set
            {
                _isPaused = value;
            }
        }

        public static bool isOver = false;

        static bool _keyboardActionsDisabled = false;
        public static bool keyboardActionsDisabled
        {
            get
            {
                return _keyboardActionsDisabled;
            }
            set
            {
                _keyboardActionsDisabled = value;
            }
        }





        /// <summary>
        /// PlayerPrefs key names, one per stored setting.
        /// </summary>
        public static string playerPrefString_locaLanguage = "locaLanguage";

        public static string playerPrefString_edgeScrollingToggled = "edgeScrollingToggled";
        public static string playerPrefString_edgeScrollingValue = "edgeScrollingValue";

        public static string playerPrefString_mapGrabValue = "mapGrabValue";

        public static string playerPrefString_cursorLocked = "cursorLocked";

        public static string playerPrefString_autosaveEnabled = "autosaveEnabled";

        public static string playerPrefString_disclaimerRead = "disclaimerRead";

        public static string playerPrefString_graphicQuality = "graphicQuality";

        public static string playerPrefString_windowMode = "windowMode";

        /// <summary>
        /// These four keys also serve as the AudioMixer's exposed parameter names, because
        /// SetVolume passes the same string to both.
        /// </summary>
        public static string playerPrefString_masterVolume = "masterVolume";
        public static string playerPrefString_musicVolume = "musicVolume";
        public static string playerPrefString_sfxVolume = "sfxVolume";
        public static string playerPrefString_uiVolume = "uiVolume";

        public static string playerPrefString_targetFpsToggled = "targetFpsToggled";
        public static string playerPrefString_targetFps = "targetFps";
        public static string playerPrefString_backgroundFpsToggled = "backgroundFpsToggled";
        public static string playerPrefString_backgroundFps = "backgroundFps";
        public static string playerPrefString_vSyncToggled = "vSyncToggled";

        public static string playerPrefString_dontShowMapRating = "dontShowMapRating";

        public static string playerPrefsString_notificationFilters = "notificationFilters";

        public static string playerPrefsString_rebinds = "rebinds";

        public static string playerPrefsString_hints = "hints";


        /// <summary>
        /// Cached values start at 0 for ints, floats and the enum until a Read or Set method
        /// assigns them; Set methods compare against them to skip unchanged writes.
        /// </summary>
        public static LocaLanguage currentLanguage
        {
            get;
            private set;
        }

        public static int currentEdgeScrollingToggled
        {
            get;
            private set;
        }

        public static float currentEdgeScrollingValue
        {
            get;
            private set;
        }

        public static float currentMapGrabValue
        {
            get;
            private set;
        }

        public static int currentCursorLocked
        {
            get;
            private set;
        }

        public static int currentAutosaveEnabled
        {
            get;
            private set;
        }

        public static int currentDisclaimerRead
        {
            get;
            private set;
        }

        public static int currentTargetFpsToggled
        {
            get;
            private set;
        }

        public static int currentTargetFps
        {
            get;
            private set;
        }

        public static int currentBackgroundFpsToggled
        {
            get;
            private set;
        }

        public static int currentBackgroundFps
        {
            get;
            private set;
        }

        public static int currentVSyncToggled
        {
            get;
            private set;
        }

        /// <summary>
        /// Each Read call fills its cache before the paired Set runs. So for language, edge
        /// scrolling, map grab and cursor lock the Set finds no difference and neither writes nor
        /// raises an event; those lines only load the caches.
        /// </summary>
        public static void ApplyAllCurrentSettings(AudioMixer audioMixer)
        {
            SetLanguage(ReadCurrentLanguage());
            
            // Needed because SetLanguage stayed silent on the language just loaded; this raises
            // languageChangeEvent so listeners pick it up.
            ApplyLanguage();

            // Writes back the stored level, or the engine's current level when none is stored; it
            // does not change the engine's level itself.
            SetGraphicQuality(ReadCurrentGraphicQuality());

            SetEdgeScrollingToggled(ReadCurrentEdgeScrollingToggledAsBoolean());
            SetEdgeScrollingValue(ReadCurrentEdgeScrollingValue());

            SetMapGrabValue(ReadCurrentMapGrabValue());

            SetCursorLocked(ReadCurrentCursorLockedAsBoolean());
            
            // Volumes are pushed into the mixer and written back without any comparison,
            // defaulting to 1 when unset.
            SetVolume(audioMixer, playerPrefString_masterVolume, ReadCurrentVolume(playerPrefString_masterVolume));
            SetVolume(audioMixer, playerPrefString_musicVolume, ReadCurrentVolume(playerPrefString_musicVolume));
            SetVolume(audioMixer, playerPrefString_sfxVolume, ReadCurrentVolume(playerPrefString_sfxVolume));
            SetVolume(audioMixer, playerPrefString_uiVolume, ReadCurrentVolume(playerPrefString_uiVolume));
        }

        public static void SetVolume(AudioMixer audioMixer, string name, float value)
        {
            const float mulitplicator = 20f;

            // Converts a linear value to decibels: 1 gives 0 dB, 0.5 gives about -6.02 dB (log10
            // 0.5 ≈ -0.301, times 20), 0.1 gives -20 dB.
            float volumeValue = Mathf.Log10(value) * mulitplicator;

            audioMixer.SetFloat(name, volumeValue);

            // The linear value, not the decibel value, is persisted, so ReadCurrentVolume returns
            // what was passed in here.
            SetFloatValue(name, value);
        }

        /// <summary>
        /// Thin PlayerPrefs wrappers used throughout; the Get variants return the supplied default
        /// when the key is missing.
        /// </summary>
        public static void SetFloatValue(string playerPrefName, float value)
        {
            PlayerPrefs.SetFloat(playerPrefName, value);
        }
        public static float GetFloatValue(string playerPrefName, float defaultValue = 0f)
        {
            return PlayerPrefs.GetFloat(playerPrefName, defaultValue);
        }

        public static void SetIntValue(string playerPrefName, int value)
        {
            PlayerPrefs.SetInt(playerPrefName, value);
        }
 

        public static int GetIntValue(string playerPrefName, int defaultValue = 0)
        {
            return PlayerPrefs.GetInt(playerPrefName, defaultValue);
        }

        /// <summary>
        /// The default language comes from Steamworks' reported language when it has one, otherwise
        /// from the OS language through LanguageSettings.
        /// </summary>
        public static LocaLanguage ReadCurrentLanguage()
        {
            LocaLanguage language;
            if (Steamworks.Functions.SteamLanguage.steamLanguage != null)
            {
                
                LocaLanguage steamLanguage = (LocaLanguage)Steamworks.Functions.SteamLanguage.steamLanguage;
                // A stored language always wins; the Steam value only fills in as the default.
                language = (LocaLanguage)GetIntValue(playerPrefString_locaLanguage, (int)steamLanguage);
            }
            else
            {
                
                LocaLanguage systemLanguage = LanguageSettings.ConvertFromSystemLanguage();
                language = (LocaLanguage)GetIntValue(playerPrefString_locaLanguage, (int)systemLanguage);
            }

            // Reading also sets the cache, which is why a following SetLanguage with this value
            // does nothing.
            currentLanguage = language;
            return currentLanguage;
        }

        public static void SetLanguage(LocaLanguage language)
        {
            // Only a different language is persisted and announced; passing the current one is a
            // no-op.
            if (language != currentLanguage)
            {
                SetIntValue(playerPrefString_locaLanguage, (int)language);

                currentLanguage = language;
                languageChangeEvent?.Invoke();
            }
        }

        /// <summary>
        /// Fires the event without touching storage, to refresh listeners after loading.
        /// </summary>
        public static void ApplyLanguage()
        {
            languageChangeEvent?.Invoke();
        }

        public static float ReadCurrentVolume(string volumeChannel)
        {
            // Full scale, 0 dB once converted, when nothing is stored.
            const float defaultVolume = 1f;

            return GetFloatValue(volumeChannel, defaultVolume);
        }

        /// <summary>
        /// The bool overloads map to 1 or 0 and defer to the int version.
        /// </summary>
        public static void SetEdgeScrollingToggled(bool toggled)
        {
            SetEdgeScrollingToggled(toggled ? 1 : 0);
        }

        public static void SetEdgeScrollingToggled(int toggled)
        {
            // Any positive input counts as on: 7 becomes 1, while 0 or -2 become 0.
            toggled = toggled > 0 ? 1 : 0;

            // The comparison is against the cache, which is 0 before any read, so switching off
            // before loading writes nothing and raises no event.
            if (toggled != currentEdgeScrollingToggled)
            {
                SetIntValue(playerPrefString_edgeScrollingToggled, toggled);
                
                currentEdgeScrollingToggled = toggled;

                cursorBehaviourChangeEvent?.Invoke();
            }
        }

        /// <summary>
        /// Stores the raw int in the cache, then returns it normalized. A stored 5 returns 1 but
        /// leaves 5 cached until the AsBoolean variant overwrites it.
        /// </summary>
        public static int ReadCurrentEdgeScrollingToggled()
        {
            int defaultValue = GameSettings.defaultEdgeScrollingToggled ? 1 : 0;

            currentEdgeScrollingToggled = GetIntValue(playerPrefString_edgeScrollingToggled, defaultValue);

            if (currentEdgeScrollingToggled <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentEdgeScrollingToggledAsBoolean()
        {
            // Overwrites the cache with the normalized 0 or 1, so later Set comparisons work on
            // the same scale.
            currentEdgeScrollingToggled = ReadCurrentEdgeScrollingToggled();

            return currentEdgeScrollingToggled > 0;
        }

        public static float ReadCurrentEdgeScrollingValue()
        {
            // Falls back to GameSettings.defaultEdgeScrollingValue when unset.
            currentEdgeScrollingValue = GetFloatValue(playerPrefString_edgeScrollingValue, GameSettings.defaultEdgeScrollingValue);

            return currentEdgeScrollingValue;
        }
        public static void SetEdgeScrollingValue(float edgeScrolling)
        {
            // Exact float comparison: any difference, however small, is persisted and raises
            // cursorBehaviourChangeEvent.
            if (edgeScrolling != currentEdgeScrollingValue)
            {
                SetFloatValue(playerPrefString_edgeScrollingValue, edgeScrolling);

                currentEdgeScrollingValue = edgeScrolling;

                cursorBehaviourChangeEvent?.Invoke();
            }
        }

        public static float ReadCurrentMapGrabValue()
        {
            currentMapGrabValue = GetFloatValue(playerPrefString_mapGrabValue, GameSettings.defaultMapGrabValue);

            return currentMapGrabValue;
        }
        public static void SetMapGrabValue(float mapGrab)
        {
            // Same exact-compare rule as the edge scrolling value, sharing the same event.
            if (mapGrab != currentMapGrabValue)
            {
                SetFloatValue(playerPrefString_mapGrabValue, mapGrab);

                currentMapGrabValue = mapGrab;

                cursorBehaviourChangeEvent?.Invoke();
            }
        }

        public static void SetCursorLocked(bool locked)
        {
            SetCursorLocked(locked ? 1 : 0);
        }

        public static void SetCursorLocked(int locked)
        {
            locked = locked > 0 ? 1 : 0;

            if (locked != currentCursorLocked)
            {
                SetIntValue(playerPrefString_cursorLocked, locked);              

                currentCursorLocked = locked;
                // With no subscriber the lock is applied here directly instead of through a
                // listener.
                if (cursorBehaviourChangeEvent != null)
                {
                    cursorBehaviourChangeEvent?.Invoke();
                }
                else
                {
                    // The re-read returns the value just written, so 1 gives CursorLockMode.Locked
                    // and 0 gives None.
                    Cursor.lockState = ReadCurrentCursorLockedAsBoolean() ? CursorLockMode.Locked : CursorLockMode.None;
                }
            }
        }

        public static int ReadCurrentCursorLocked()
        {
            // Uses GameSettings.defaultCursorLocked when nothing is stored.
            int defaultValue = GameSettings.defaultCursorLocked ? 1 : 0;

            currentCursorLocked = GetIntValue(playerPrefString_cursorLocked, defaultValue);

            if (currentCursorLocked <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentCursorLockedAsBoolean()
        {
            currentCursorLocked = ReadCurrentCursorLocked();

            return currentCursorLocked > 0;
        }

        public static void SetAutosaveEnabled(bool enabled)
        {
            SetAutosaveEnabled(enabled ? 1 : 0);
        }

        public static void SetAutosaveEnabled(int enabled)
        {
            enabled = enabled > 0 ? 1 : 0;

            if (enabled != currentAutosaveEnabled)
            {
                SetIntValue(playerPrefString_autosaveEnabled,enabled);
                
                currentAutosaveEnabled = enabled;

                autosaveEnabledhangeEvent?.Invoke();
                
            }
        }

        /// <summary>
        /// Unlike the other toggle readers this one leaves the cache alone; only
        /// ReadCurrentAutosaveEnabledAsBoolean updates currentAutosaveEnabled.
        /// </summary>
        public static int ReadCurrentAutosaveEnabled()
        {
            int defaultValue = GameSettings.defaultAutosaveEnabled ? 1 : 0;

            // The stored value reuses the defaultValue variable before being normalized.
            defaultValue = GetIntValue(playerPrefString_autosaveEnabled, defaultValue);
            
            if (defaultValue <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentAutosaveEnabledAsBoolean()
        {
            currentAutosaveEnabled = ReadCurrentAutosaveEnabled();

            return currentAutosaveEnabled > 0;
        }

        /// <summary>
        /// Always writes, with no cache or event; applying the level is left to GraphicSettings.
        /// </summary>
        public static void SetGraphicQuality(int qualityLevel)
        {
            SetIntValue(playerPrefString_graphicQuality,qualityLevel);
        }

        public static int ReadCurrentGraphicQuality()
        {                        
            // Defaults to the engine's active quality level when nothing is stored.
            int currentGraphicQuality = GetIntValue(playerPrefString_graphicQuality, QualitySettings.GetQualityLevel());
            return currentGraphicQuality;
        }

        public static void SetWindowMode(FullScreenMode fullScreenMode)
        {
            // FullScreenMode is stored by its int value.
            SetIntValue(playerPrefString_windowMode, (int)fullScreenMode);
        }

        public static FullScreenMode ReadCurrentWindowMode()
        {
            // Falls back to the current screen mode when unset.
            return (FullScreenMode)GetIntValue(playerPrefString_windowMode, (int)Screen.fullScreenMode);
        }

        public static void SetDisclaimerRead(bool read)
        {
            SetDisclaimerRead(read ? 1 : 0);
        }

        /// <summary>
        /// The disclaimer flag raises no event; it is only persisted and cached.
        /// </summary>
        public static void SetDisclaimerRead(int read)
        {
            read = read > 0 ? 1 : 0;

            if (read != currentDisclaimerRead)
            {
                SetIntValue(playerPrefString_disclaimerRead, read);
                               
                currentDisclaimerRead = read;
            }
        }

        public static int ReadCurrentDisclaimerRead()
        {
            // Defaults to 0, independent of GameSettings.
            int defaultValue = 0;

            currentDisclaimerRead = GetIntValue(playerPrefString_disclaimerRead, defaultValue);

            if (currentDisclaimerRead <= 0)
            {
                
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentDisclaimerReadAsBoolean()
        {
            currentDisclaimerRead = ReadCurrentDisclaimerRead();

            return currentDisclaimerRead > 0;
        }
        


        public static void SetTargetFpsToggled(bool toggled)
        {
            SetTargetFpsToggled(toggled ? 1 : 0);
        }

        public static void SetTargetFpsToggled(int toggled)
        {
            toggled = toggled > 0 ? 1 : 0;

            // The cache is not assigned here. ApplyTargetFpsStatic re-reads the toggle through
            // ReadCurrentTargetFpsToggledAsBoolean, which refreshes it when a GraphicSettings
            // instance is registered.
            if (toggled != currentTargetFpsToggled)
            {
                SetIntValue(playerPrefString_targetFpsToggled, toggled);

                // Re-runs the foreground frame-rate choice so the change takes effect immediately.
                GraphicSettings.ApplyTargetFpsStatic();
            }
        }

        public static int ReadCurrentTargetFpsToggled()
        {
            int defaultValue = GameSettings.defaultTargetFpsToggled ? 1 : 0;

            currentTargetFpsToggled = GetIntValue(playerPrefString_targetFpsToggled, defaultValue);

            if (currentTargetFpsToggled <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentTargetFpsToggledAsBoolean()
        {            
            currentTargetFpsToggled = ReadCurrentTargetFpsToggled();

            return currentTargetFpsToggled > 0;
        }
        
        /// <summary>
        /// Always persisted and applied, even when unchanged; GraphicSettings uses it only while
        /// the target fps toggle is on.
        /// </summary>
        public static void SetTargetFpsValue(int value)
        {
            SetIntValue(playerPrefString_targetFps, value);

            GraphicSettings.ApplyTargetFpsStatic();
        }

        public static int ReadCurrentTargetFpsValue()
        {
            // Uses GameSettings.defaultTargetFps when unset.
            int value = GetIntValue(playerPrefString_targetFps, GameSettings.defaultTargetFps);

            return value;
        }

        public static void SetBackgroundFpsToggled(bool toggled)
        {
            SetBackgroundFpsToggled(toggled ? 1 : 0);
        }

        public static void SetBackgroundFpsToggled(int toggled)
        {
            toggled = toggled > 0 ? 1 : 0;

            if (toggled != currentBackgroundFpsToggled)
            {
                // Persisted and cached only; the background rate takes effect when
                // GraphicSettings.ApplyTargetFps runs with background set.
                SetIntValue(playerPrefString_backgroundFpsToggled, toggled);              

                currentBackgroundFpsToggled = toggled;
            }
        }

        public static int ReadCurrentBackgroundFpsToggled()
        {
            int defaultValue = GameSettings.defaultBackgroundFpsToggled ? 1 : 0;

            currentBackgroundFpsToggled = GetIntValue(playerPrefString_backgroundFpsToggled, defaultValue);

            if (currentBackgroundFpsToggled <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadCurrentBackgroundFpsToggledAsBoolean()
        {
            currentBackgroundFpsToggled = ReadCurrentBackgroundFpsToggled();

            return currentBackgroundFpsToggled > 0;
        }

        public static void SetBackgroundFpsValue(int value)
        {
            // Persisted without applying; it is read on the next background ApplyTargetFps call.
            SetIntValue(playerPrefString_backgroundFps, value);
        }

        public static int ReadCurrentBackgroundFpsValue()
        {
            // Uses GameSettings.defaultBackgroundFps when unset.
            int value = GetIntValue(playerPrefString_backgroundFps, GameSettings.defaultBackgroundFps);

            return value;
        }

        public static void SetVSyncToggled(bool toggled)
        {
            SetVSyncToggled(toggled ? 1 : 0);
        }

        public static void SetVSyncToggled(int toggled)
        {
            toggled = toggled > 0 ? 1 : 0;

            // The cache is not set here either. ApplyTargetFps reads vsync only when the target
            // fps toggle is off, so that path alone refreshes currentVSyncToggled.
            if (toggled != currentVSyncToggled)
            {
                SetIntValue(playerPrefString_vSyncToggled, toggled);

                GraphicSettings.ApplyTargetFpsStatic();
            }
        }

        public static int ReadVSyncToggled()
        {
            int defaultValue = GameSettings.defaultVSyncToggled ? 1 : 0;

            currentVSyncToggled = GetIntValue(playerPrefString_vSyncToggled, defaultValue);

            if (currentVSyncToggled <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        public static bool ReadVSyncToggledAsBoolean()
        {
            currentVSyncToggled = ReadVSyncToggled();

            return currentVSyncToggled > 0;
        }

        /// <summary>
        /// Stored as 1 or 0, with no cache or event.
        /// </summary>
        public static void SetMapRatingDontShowToggle(bool state)
        {
            int value = state ? 1 : 0;
            SetIntValue(playerPrefString_dontShowMapRating, value);
        }

        public static int ReadCurrentMapRatingDontShowToggle()
        {
            // Reads 0 when the key was never written.
            return GetIntValue(playerPrefString_dontShowMapRating, 0);
        }

        public static void SetNotificationFiltersValue(string value)
        {
            // The string contents are not interpreted here; callers own their format.
            PlayerPrefs.SetString(playerPrefsString_notificationFilters, value);
        }

        public static string ReadCurrentNotificationFilter()
        {
            // Returns PlayerPrefs' built-in default when the key is unset.
            return PlayerPrefs.GetString(playerPrefsString_notificationFilters);
        }

        public static void SetCurrentRebinds(string value)
        {
            PlayerPrefs.SetString(playerPrefsString_rebinds, value);
        }

        public static string ReadCurrentRebinds()
        {
            return PlayerPrefs.GetString(playerPrefsString_rebinds);
        }

        public static void DeleteRebinds()
        {
            // Removes the key entirely, so ReadCurrentRebinds returns the PlayerPrefs default
            // afterwards.
            PlayerPrefs.DeleteKey(playerPrefsString_rebinds);
        }

        public static string ReadHintData()
        {
            return PlayerPrefs.GetString(playerPrefsString_hints);
        }

        public static void SetCurrentHintData(string value)
        {
            PlayerPrefs.SetString(playerPrefsString_hints, value);
        }


        public static bool HasKey(string key)
        {
            // Lets callers tell a stored setting apart from one that would only return its
            // default.
            if (PlayerPrefs.HasKey(key))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
