#if UNITY_EDITOR
using TerraScape.Configs;
using TerraScape.UI;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using InputActions = TerraScape.Gameplay.InputActions;
using InputActionHelper = TerraScape.Gameplay.PlayerInput.InputActionHelper;

namespace TerraScape.Map.Editor
{
    /// <summary>
    /// The map editor's UI: wires the generate, load and save panels to the HexMapEditor of the
    /// "Hex Grid" (generating and loading first ask to save unsaved changes), offers the biomes and
    /// features of the configuration as buttons, and edits the cell under the pointer in the chosen
    /// mode while the left mouse button is held. Moving onto a neighbour while it is held is a drag
    /// in that direction (rivers, mountain ridges).
    /// </summary>
    public class HexMapEditorUi : MonoBehaviour
    {
        [SerializeField] private GenerateMapPanel generateMapPanel;
        [SerializeField] private LoadMapPanel loadMapPanel;
        [SerializeField] private SaveMapPanel saveMapPanel;
        [SerializeField] private DialogPanel dialogPanel;
        [SerializeField] private string newDialogHeadingLoca = "ui_new";
        [SerializeField] private string newDialogTextLoca = "ui_save_before";
        [SerializeField] private RectTransform biomesContainer;
        [SerializeField] private RectTransform featuresContainer;
        [SerializeField] private FeatureButton featureButtonPrefab;
        [SerializeField] private TMP_InputField elevationInput;

        private HexGrid hexGrid;
        private HexMapEditor hexMapEditor;
        private MapEditorMode mode = MapEditorMode.NONE;
        private int elevation = 1;
        private HexCellBiome biome = HexCellBiome.None;
        private HexCellFeature feature = HexCellFeature.None;
        private InputAction editAction;
        private HexCell previousCell;

        public void Initialize()
        {
            hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
            hexMapEditor = hexGrid.hexMapEditor;

            generateMapPanel.Initialize(dialogPanel, hexMapEditor.GenerateNewMap, OnOpenGenerateOrLoad);
            loadMapPanel.Initialize(dialogPanel, hexMapEditor.LoadMap, OnOpenGenerateOrLoad);
            saveMapPanel.Initialize(dialogPanel, hexMapEditor.SaveMap);

            foreach (MapBiome mapBiome in Configurations._configs.mapBiomes.GetAllBiomes())
            {
                FeatureButton button = Instantiate(featureButtonPrefab, biomesContainer);
                button.name = mapBiome.biomeType.ToString();
                button.SetBiome(mapBiome, selected => biome = selected.biomeType);
            }
            foreach (MapFeature mapFeature in Configurations._configs.mapFeatures.features)
            {
                FeatureButton button = Instantiate(featureButtonPrefab, featuresContainer);
                button.name = mapFeature.featureType.ToString();
                button.SetFeature(mapFeature, selected => feature = selected.featureType);
            }

            // Text that does not parse keeps the elevation as it was.
            elevationInput.text = elevation.ToString();
            elevationInput.onEndEdit.AddListener(value =>
            {
                if (int.TryParse(value, out int newElevation)) elevation = newElevation;
                elevationInput.text = elevation.ToString();
            });

            editAction = new InputActions().asset.FindAction(InputActionHelper.LeftMouseButton.ToString(), true);
            editAction.Enable();
        }

        /// <summary>
        /// For the mode buttons: the MapEditorMode by its number.
        /// </summary>
        public void SelectMode(int mode)
        {
            this.mode = (MapEditorMode)mode;
        }

        private void OnOpenGenerateOrLoad()
        {
            if (hexMapEditor.HasChanges)
            {
                dialogPanel.ShowDialog(DialogType.YesNo, newDialogHeadingLoca, newDialogTextLoca, (option, inputValue) =>
                {
                    if (option == DialogOption.Positive)
                    {
                        saveMapPanel.ActivateContent(true);
                    }
                });
            }
        }

        /// <summary>
        /// A cell is edited once when the pointer reaches it; over the UI or with the button up
        /// the drag ends.
        /// </summary>
        private void Update()
        {
            if (editAction == null || !editAction.IsPressed() || EventSystem.current.IsPointerOverGameObject())
            {
                previousCell = null;
                return;
            }

            Ray ray = Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue());
            int layerMask = LayerMask.GetMask(LayerSettings.terrainLayerName, LayerSettings.waterLayerName);
            HexCell cell = Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, layerMask) ? hexGrid.GetCell(hit.point) : null;
            if (cell == null || cell == previousCell)
            {
                return;
            }

            HexDirection? dragDirection = previousCell != null ? previousCell.GetDirection(cell) : null;
            hexMapEditor.EditCell(cell, mode, dragDirection, elevation, biome, feature);
            previousCell = cell;
        }
    }
}
#endif
