/*
 * Applies screen, quality, post-processing and frame-rate settings through one scene instance,
 * which Awake registers in a static field so the Static methods can reach it. Start loads the
 * persisted quality level and frame-rate policy. A quality change is persisted through
 * CurrentSettings, applied to the engine through GraphicQualities, and matched with that quality's
 * post-processing profile on the scene's global Volume.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace TerraScape.Settings
{
    public class GraphicSettings : MonoBehaviour
    {
        /// <summary>
        /// Lower bound for ChangeResolution, applied to each axis separately.
        /// </summary>
        public static int minResolutionWith = 1280;
        public static int minResolutionHeight = 720;
        private static GraphicSettings _graphicSettings = null;
        [SerializeField] private GraphicQualities qualitySettings;
        private Volume globalVolume;

        private void Awake()
        {
            _graphicSettings = this;
            
            if (globalVolume == null)
            {
                // Takes the first active Volume found in the scene; its profile follows the
                // quality level.
                globalVolume = FindObjectOfType<Volume>();
            }

            _graphicSettings = this;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Reading defaults to the engine's current level and SetCurrentQuality writes it back,
            // so a stored value exists after the first run.
            SetCurrentQuality(CurrentSettings.ReadCurrentGraphicQuality());
            ApplyTargetFps();

        }

        //Suffixed Static is for calls from extern
        #region Graphic Quality Settings

        public static void ChangeResolutionStatic(Resolution resolution)
        {
            // These forwarders, apart from ApplyTargetFpsStatic, need an instance that Awake has
            // registered; they do not check for one.
            _graphicSettings.ChangeResolution(resolution);
        }

        public void ChangeResolution(Resolution resolution)
        {          
            // Example: 1024x600 becomes 1280x720, 1600x600 becomes 1600x720, and 1920x1080 stays
            // unchanged.
            int adaptedWidth = Mathf.Max(resolution.width, GraphicSettings.minResolutionWith);
            int adaptedheight = Mathf.Max(resolution.height, GraphicSettings.minResolutionHeight);
            // Keeps the current window mode.
            Screen.SetResolution(adaptedWidth, adaptedheight, Screen.fullScreenMode);

            
            ApplyTargetFps();
        }

        public static void SetCurrentQualityStatic(int qualityLevel)
        {
            _graphicSettings.SetCurrentQuality(qualityLevel);
        }
        public void SetCurrentQuality(int qualityLevel)
        {
            // A level missing from the GraphicQualities list yields its default value.
            GraphicQuality quality = qualitySettings.GetQualityLevel(qualityLevel);

            SetCurrentQuality(quality);

        }

        public static void SetCurrentQualityStatic(GraphicQuality quality)
        {
            _graphicSettings.SetCurrentQuality(quality);
        }

        public void SetCurrentQuality(GraphicQuality quality)
        {
            // Persists first, then sets the engine level through GraphicQualities, then swaps the
            // Volume profile.
            CurrentSettings.SetGraphicQuality(quality.qualityLevel);                     
            qualitySettings.SetCurrentQuality(quality);

            AdaptPostProcessing(quality);

        }

        public static void SetCurrentWindowModeStatic(FullScreenMode fullScreenMode)
        {
            _graphicSettings.SetCurrentWindowMode(fullScreenMode);
        }

        public void SetCurrentWindowMode(FullScreenMode fullScreenMode)
        {
            CurrentSettings.SetWindowMode(fullScreenMode);
            Screen.fullScreenMode = fullScreenMode;
        }

        public static void AdaptPostProcessingStatic(GraphicQuality quality)
        {
            _graphicSettings.AdaptPostProcessing(quality);
        }

        public void AdaptPostProcessing(GraphicQuality quality)
        {
            // Without a scene Volume the profile change is skipped.
            if (globalVolume != null)
            {
                globalVolume.profile = quality.ppVolume;
            }
        }

        public static void ApplyTargetFpsStatic(bool background = false)
        {
            // Returns quietly when no instance is loaded, because the CurrentSettings setters call
            // this at any time.
            if (_graphicSettings == null)
            {
                return;
            }
            _graphicSettings.ApplyTargetFps(background);
        }

         public void ApplyTargetFps(bool background = false)
        {
            // In background mode the rate changes only when its toggle is on; otherwise the
            // current rate is left alone. In the foreground a toggled target fps is used with
            // vsync off. Otherwise the rate is -1 with vsync taken from the setting. Example:
            // target off, vsync on gives vSyncCount 1 and targetFrameRate -1.
            if (background && CurrentSettings.ReadCurrentBackgroundFpsToggledAsBoolean())
            {
                SetTargetFrameRate(CurrentSettings.ReadCurrentBackgroundFpsValue(),false);
            }
            else if (!background)
            {
                if (CurrentSettings.ReadCurrentTargetFpsToggledAsBoolean())
                {
                    SetTargetFrameRate(CurrentSettings.ReadCurrentTargetFpsValue(),false);
                }
                else
                {
                    bool vsync = CurrentSettings.ReadVSyncToggledAsBoolean() ; 
                    SetTargetFrameRate(-1, vsync);
                }

            }
        }

        private void SetTargetFrameRate(int frames, bool vsync)
        {
            // A vSyncCount of 1 waits for every refresh, and Unity ignores targetFrameRate while
            // vSyncCount is above 0.
            QualitySettings.vSyncCount = vsync ? 1 : 0;
            Application.targetFrameRate = frames;
        }
        #endregion
    }

}
