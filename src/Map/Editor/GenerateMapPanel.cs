/*
 * Builds the map-generation dialog and turns the player's choices into a MapData request.
 * Initialize must run first: it stores the callbacks, fills the three dropdowns from their enums
 * with the current defaults preselected, and hooks the offset fields so their text is rewritten to
 * a valid number when editing ends. SelectGenerate later reads those controls back, casting
 * dropdown indices to enum values. It then passes the new MapData to onGenerate. ActivateContent
 * shows or hides the panel and sets a global keyboard flag to match.
 */
using System;
using System.Collections.Generic;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Loca;
using TerraScape.Settings;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace TerraScape.Map.Editor
{
    public class GenerateMapPanel : Panel
    {
        #region Fields
        [SerializeField]
        private TMP_InputField customSeedInput;
        [SerializeField]
        private LocalizedDropdown mapSizeDropdown;
        [SerializeField]
        private LocalizedDropdown mapShapeDropdown;
        [SerializeField]
        private LocalizedDropdown landscapeDropdown;
        [SerializeField]
        private TMP_InputField xOffsetInput;
        [SerializeField]
        private TMP_InputField yOffsetInput;
        [SerializeField]
        private TMP_InputField elevationOffsetInput;

        public Action<MapData, Action> onGenerate;
        private Action onOpen;
        private DialogPanel dialogPanel;
        private MapSize mapSize = MapSize.Medium;
        private MapShape mapShape;
        private LandscapeType landscape = LandscapeType.MixedLandscape;
        #endregion

        #region Functions
        /// <summary>
        /// Showing the panel runs onOpen after the base activation. The global keyboard-actions
        /// flag follows visibility, so it is set while the panel is shown and cleared when it is
        /// hidden.
        /// </summary>
        public void ActivateContent(bool activate)
        {
            base.ActivateContent(activate, tryUseHook: true);

            if (activate)
            {
                onOpen?.Invoke();
            }

            CurrentSettings.keyboardActionsDisabled = activate;
        }
        /// <summary>
        /// The onGenerate and onOpen callbacks may be null; both are invoked with null checks. Each
        /// dropdown's start index stays -1 if no enum member equals the current field value.
        /// </summary>
        public void Initialize(DialogPanel dialogPanel, Action<MapData, Action> onGenerate = null, Action onOpen = null)
        {
            this.dialogPanel = dialogPanel;
            this.onGenerate = onGenerate;
            this.onOpen = onOpen;

            // Option order follows Enum.GetValues, and SelectGenerate casts the chosen index
            // straight back to MapSize. This assumes the members are numbered 0, 1, 2, … in that
            // order.
            Array mapSizes = Enum.GetValues(typeof(MapSize));
            List<string> mapSizeOptions = new List<string>();
            int startMapSizeIndex = -1;
            int mapSizeIndex = 0;
            foreach (MapSize size in mapSizes)
            {
                if (size == mapSize)
                {
                    startMapSizeIndex = mapSizeIndex;
                }

                mapSizeOptions.Add(Helper.ToLocaId(size));
                mapSizeIndex++;
            }
            mapSizeDropdown.Init(mapSizeOptions, startMapSizeIndex);

            Array mapShapes = Enum.GetValues(typeof(MapShape));
            List<string> mapShapeOptions = new List<string>();
            int startMapShapeIndex = -1;
            int mapShapeIndex = 0;
            foreach (MapShape shape in mapShapes)
            {
                if (shape == mapShape)
                {
                    startMapShapeIndex = mapShapeIndex;
                }

                mapShapeOptions.Add(Helper.ToLocaId(shape));
                mapShapeIndex++;
            }
            mapShapeDropdown.Init(mapShapeOptions, startMapShapeIndex);

            Array landscapeTypes = Enum.GetValues(typeof(LandscapeType));
            List<string> landscapeOptions = new List<string>();
            int startLandscapeIndex = -1;
            int landscapeIndex = 0;
            foreach (LandscapeType type in landscapeTypes)
            {
                if (type == landscape)
                {
                    startLandscapeIndex = landscapeIndex;
                }

                landscapeOptions.Add(Helper.ToLocaId(type));
                landscapeIndex++;
            }
            landscapeDropdown.Init(landscapeOptions, startLandscapeIndex);

            // If TryParse fails, val is 0. The result is then clamped to [-1, 1], so "2.5" becomes
            // "1" and "abc" becomes "0".
            xOffsetInput.onEndEdit.AddListener((string value) =>
            {
                float val = 0f;
                float.TryParse(value, out val);
                val = Mathf.Clamp(val, -1f, 1f);
                xOffsetInput.text = val.ToString();
            });

            yOffsetInput.onEndEdit.AddListener((string value) =>
            {
                float val = 0f;
                float.TryParse(value, out val);
                val = Mathf.Clamp(val, -1f, 1f);
                yOffsetInput.text = val.ToString();
            });

            // Elevation text is normalized to a non-negative integer: "-3" becomes "0", and
            // unparsable text becomes "0".
            elevationOffsetInput.onEndEdit.AddListener((string value) =>
            {
                int val = 0;
                int.TryParse(value, out val);
                val = Mathf.Max(val, 0);
                elevationOffsetInput.text = val.ToString();
            });
        }

        /// <summary>
        /// Hiding the panel first also clears the keyboard flag before generation starts.
        /// </summary>
        public void SelectGenerate()
        {
            ActivateContent(false);

            MapSize selectedSize = (MapSize)mapSizeDropdown.value;
            int mapShapeIndex = mapShapeDropdown.value;
            if (mapShapeIndex > 3)
            {
                mapShapeIndex = mapShapeIndex - 3 - 999;
            }
            MapShape selectedShape = (MapShape)mapShapeIndex;
            LandscapeType landscape = (LandscapeType)landscapeDropdown.value;
            // Parse relies on the onEndEdit listeners having already rewritten these fields to
            // numeric text. The offsets are clamped again here, matching the range the listeners
            // enforce.
            int elevationOffset = int.Parse(elevationOffsetInput.text);
            float xOffset = float.Parse(xOffsetInput.text);
            float yOffset = float.Parse(yOffsetInput.text);
            Vector2 landscapeOffset = new Vector2(Mathf.Clamp(xOffset, -1f, 1f), Mathf.Clamp(yOffset, -1f, 1f));
            // An empty seed field is passed as null rather than as an empty string. The second
            // callback argument is always null from this path.
            onGenerate?.Invoke(new MapData(customSeedInput.text.Length > 0 ? customSeedInput.text : null, selectedSize, selectedShape, landscape, elevationOffset, landscapeOffset), null);
        }
        #endregion
    }
}
