using TerraScape;
using UnityEngine;


namespace TerraScape.Settings
{
    /// <summary>
    /// Holds defaults for the player's preferences as statics, which need no asset, plus gameplay
    /// options set per asset in the Inspector.
    /// </summary>
    [CreateAssetMenu(fileName = "GameSettings", menuName = "TerraScape/Gameplay/GameSettings", order = 1)]
    public class GameSettings : ScriptableObject
    {
        /// <summary>
        /// Static fields do not show in the Inspector, so this header is the only part of them seen
        /// there.
        /// </summary>
        [Header("Default Gameplay Settings are static within this script")]

        public static bool defaultEdgeScrollingToggled = true; //If moving the mouse to the edge of the screen moves the camera
        public static float defaultEdgeScrollingValue = 0.5f; //How much the mouse at the edge of the screen moves the camera
        
        public static float defaultMapGrabValue = 0.5f; //How much the camera is moved when grabbing with middle mouse
        
        public static bool defaultCursorLocked = true; //If the cursor is locked in the center of the screen during rotation or hidden
       
        public static bool defaultAutosaveEnabled = false;

        public static float defaultTooltipDelay = 0.5f;

        public static bool defaultTargetFpsToggled = false;
        public static int defaultTargetFps = 60;

        public static bool defaultBackgroundFpsToggled = true;
        public static int defaultBackgroundFps = 15;
        public static bool defaultVSyncToggled = true;

        [SerializeField] private bool _startWithLevel0Decks = true;
        public bool startWithLevel0Decks
        {
            get { return _startWithLevel0Decks; }
        }

        [SerializeField] private bool _keepBuildingsSelected = true;
        public bool keepBuildingsSelected
        {
            get { return _keepBuildingsSelected; }
        }

        [SerializeField] private bool _useBuildingPointsInsteadOfValueForDeckLeveling = false;
        public bool useBuildingPointsInsteadOfValueForDeckLeveling
        {
            get { return _useBuildingPointsInsteadOfValueForDeckLeveling; }
        }

        [SerializeField] private bool _autoEndTurnsInMultiplayer = true;
        public bool autoEndTurnsInMultiplayer
        {
            get { return _autoEndTurnsInMultiplayer; }
        }

        /// <summary>
        /// The first asset that calls InitStaticGameSettings stays the instance; later calls are
        /// ignored.
        /// </summary>
        public static GameSettings gameSettings;
        public void InitStaticGameSettings()
        {
            if (gameSettings == null)
            {
                gameSettings = this;
            }
        }
    }
}
