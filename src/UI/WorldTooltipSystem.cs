/*
 * Watches the pointer over the hex map on a tick from the shared tick system. After the pointer
 * rests on one cell for hoverTime, it shows that cell's tooltip through the panel and highlights
 * the cell. Each tick first checks for anything that blocks hovering (a building preview, the
 * pointer over UI, a moving camera). It then raycasts to find the cell and either resets, moves
 * the tooltip, switches to the new cell or advances the hover timer. hoveredCell, showingTooltip
 * and timer are the shared state. Several methods act only while showingTooltip is true, so resets
 * hide first and clear it last. Initialize must run before any tick arrives.
 */
using System.Collections.Generic;
using TerraScape.Configs;
using UnityEngine;
using UnityEngine.EventSystems;
using MyBox;
using TerraScape.Gameplay;
using TerraScape.Map;
using TerraScape.TickSystem;
using TerraScape.Utilities;
using static UnityEngine.InputSystem.Pointer;
using MergedBuildingType = TerraScape.Configs.MergedBuildingType;

namespace TerraScape.UI
{
    public class WorldTooltipSystem : MonoBehaviour
    {
        #region Internal Classes

        /// <summary>
        /// One tooltip row: which panel row to fill, the localization ID for its text and an
        /// optional icon.
        /// </summary>
        public struct TooltipInstance
        {
            public TooltipType tooltipType;
            public string locaID;
            public Sprite sprite;

            public TooltipInstance(TooltipType tooltipType, string locaID, Sprite sprite)
            {
                this.tooltipType = tooltipType;
                this.locaID = locaID;
                this.sprite = sprite;
            }
        }

        /// <summary>
        /// HexCellWorldPosition anchors the tooltip on the cell's projected position. The two mouse
        /// modes use the pointer position when the tooltip appears. UpdateMousePosition also moves
        /// the tooltip with the pointer and uses a faster tick.
        /// </summary>
        public enum TooltipPositionType
        {
            HexCellWorldPosition,
            StaticMousePosition,
            UpdateMousePosition
        }

        public enum TooltipType
        {
            Biome,
            Feature,
            Blocker,
            Building,
            MergedBuilding,
            Extra,

            /// <summary>
            /// Used as the default type for panel rows, so a row that is left unset matches no
            /// instance.
            /// </summary>
            NONE = 999
        }

        public enum HighlightType
        {
            ProjectedOutline = 1,
            HexcellHighlight = 2,

            NONE = 999
        }
        #endregion

        #region Private Fields

        [Header("Base Settings")]
        [SerializeField] private bool isActive = true;
        /// <summary>
        /// Seconds the pointer must stay on one cell, counted in ticks, before the tooltip appears.
        /// </summary>
        [SerializeField] private float hoverTime = 1.5f;
        [SerializeField] private TooltipPositionType tooltipPositionType = TooltipPositionType.StaticMousePosition;

        [SerializeField] private WorldTooltipPanel worldTooltipPanel = null;

        [Header("Highlight")]
        [SerializeField] private HighlightType highlightType = HighlightType.HexcellHighlight;
        [SerializeField][ColorUsage(true, true)][ConditionalField(nameof(highlightType),false, HighlightType.HexcellHighlight, HighlightType.ProjectedOutline)] private Color highlightColor = Color.white;
        [SerializeField] [ConditionalField(nameof(highlightType), false, HighlightType.ProjectedOutline)] private GameObject outlineHighlightPrefab = null;
        [SerializeField] [ConditionalField(nameof(highlightType), false, HighlightType.ProjectedOutline)] private Vector3 outlineHighlightScale = Vector3.one;

        [SerializeField] [ConditionalField(nameof(highlightType), false, HighlightType.HexcellHighlight, HighlightType.ProjectedOutline)] private float highlightFadeInTime = 0.5f;
        [SerializeField] [ConditionalField(nameof(highlightType), false, HighlightType.HexcellHighlight, HighlightType.ProjectedOutline)] private float highlightFadeOutTime;

        /// <summary>
        /// The raycast only hits colliders on layer 10.
        /// </summary>
        private LayerMask layerMask = 1 << 10;

        private HexCell hoveredCell = null;
        private Camera mainCamera;
        private Game game;
        private GameObject outlineHighlight;
        private MeshRenderer outlineRenderer;

        private bool mouseOverUI;
        private bool showingTooltip;
        private float timer;

        private Ray inputRay;
        private RaycastHit raycastHit;

        /// <summary>
        /// The tick whose rate drives both hover detection and the hover timer.
        /// </summary>
        private CustomTick tickSystemUpdate;
        #endregion

        #region Public Fields
        /// <summary>
        /// Cleared by ShowTooltipAndHighlight by default, which stops hover ticks from changing a
        /// tooltip shown from code.
        /// </summary>
        public bool IsActive { get => isActive; set => isActive = value; }
        #endregion


        #region Init

        private void Start()
        {

        }

        private void OnDestroy()
        {
            tickSystemUpdate.onTick -= OnUpdate;
        }

        /// <summary>
        /// Must be called before the first tick, because OnUpdate reads game and mainCamera.
        /// </summary>
        public void Initialize()
        {
            game = Game.currentGame;
            mainCamera = Camera.main;
            InitUpdate();
        }

        private void InitUpdate()
        {
            // The GETTER_10TPS tick is used when the tooltip follows the mouse, so it moves
            // smoothly. The other modes only need GETTER_2TPS to detect hovering.
            if (tooltipPositionType == TooltipPositionType.UpdateMousePosition)
            {
                tickSystemUpdate = TimeTickSystem.Instance.GetCustomTickByType(TickType.GETTER_10TPS);
            }
            else 
            {
                tickSystemUpdate = TimeTickSystem.Instance.GetCustomTickByType(TickType.GETTER_2TPS);
            }

            tickSystemUpdate.onTick += OnUpdate;
        }
        #endregion

        #region Update

        /// <summary>
        /// The tick handler does nothing while disabled or blocked, so the hover timer pauses
        /// rather than resets.
        /// </summary>
        private void OnUpdate()
        {
            if (!IsActive)
                return;

            if (IsBlocked())
                return;

            UpdateHoverHexcell();
        }

        /// <summary>
        /// Checks run in this order. The UI check hides an open tooltip, and the camera check
        /// resets it, before the tick is abandoned.
        /// </summary>
        private bool IsBlocked()
        {
            if (HasBuildingPreview())
                return true;

            if (MouseOverUI())
                return true;

            if (CameraMoving())
                return true;

            if (!MouseOverWorld())
                return true;

            return false;
        }

        private bool HasBuildingPreview()
        {
            return game.HasBuildingPreview ? true : false;
        }

        private bool MouseOverUI()
        {
            // mouseOverUI latches, so the highlight and tooltip are hidden once on entering UI and
            // not on every tick. hoveredCell and showingTooltip stay as they were.
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                if (!mouseOverUI)
                {
                    mouseOverUI = true;
                    HideHighlight(hoveredCell);
                    HideTooltip();
                }
                return true;
            }
            return false;
        }

        private bool CameraMoving()
        {
            if (HexMapCamera._hexMapCamera.IsMoving)
            {
                // Only a visible tooltip is reset. A hover still counting is left, and its timer
                // resumes after the camera stops.
                if (hoveredCell != null && showingTooltip)
                {
                    ResetValues();                
                }
                return true;
            }
            return false;
        }

        private bool MouseOverWorld()
        {
            // On the first tick after the pointer leaves UI, the latch is cleared and the tick
            // still counts as blocked, so hovering resumes one tick later.
            if (mouseOverUI)
            {
                mouseOverUI = false;
                return false;
            }
            return true;
        }

        private void UpdateHoverHexcell()
        {
            // Prefers the Input System mouse and falls back to the legacy input position, the same
            // source GetPosition uses.
            Vector2 mousePosition = Input.mousePosition;
            if (PlayerInput.CurrentMouse != null)
            {
                mousePosition = PlayerInput.CurrentMouse.position.ReadValue();
            }
            inputRay = mainCamera.ScreenPointToRay(mousePosition);

            if (Physics.Raycast(inputRay, out raycastHit, float.PositiveInfinity, layerMask))
            {
                HexCell newHoveredCell = game.hexGrid.GetCell(raycastHit.point);

                // Each step returns true when it has handled the tick. The hover timer only
                // advances when the pointer stays on the same valid cell.
                if (ResetEmpty(newHoveredCell))
                    return;

                if (UpdateTooltipPosition(newHoveredCell))
                    return;

                if (NewHoverCell(newHoveredCell))
                    return;

                HoverTimerUpdate();
            }
            else
            {
                // A miss resets only a visible tooltip. A hover still counting keeps its cell and
                // timer.
                ResetEmpty(null);
            }
        }

        private bool UpdateTooltipPosition(HexCell newHoveredCell)
        {
            // Only in follow mode, and only for the cell already showing, the tooltip moves
            // instead of restarting.
            if (tooltipPositionType == TooltipPositionType.UpdateMousePosition && hoveredCell != null && newHoveredCell == hoveredCell && showingTooltip)
            {
                worldTooltipPanel.UpdateTooltipPosition(GetPosition(hoveredCell));
                return true;
            }
            return false;
        }

        private bool NewHoverCell(HexCell newHoveredCell)
        {
            if (newHoveredCell != hoveredCell && ValidCell(newHoveredCell))
            {
                // Switching cells hides the old cell's tooltip and highlight and sets the timer to
                // zero. The switching tick itself doesn't count toward hoverTime.
                ResetValues();

                hoveredCell = newHoveredCell;
                return true;
            }
            return false;
        }

        private bool ResetEmpty(HexCell hexcell)
        {
            // Ghost and half or third cells reset the state even when no tooltip is showing, so
            // their tooltips never count down.
            if ((hexcell == null && showingTooltip) || (hexcell != null && (hexcell.IsGhostCell || hexcell.IsHalfOrThirdCell)))
            {
                ResetValues();
                return true;
            }
            return false;
        }

        private void ResetValues()
        {
            // Both hide calls return early once showingTooltip is false, so they must run before
            // the flag is cleared.
            HideHighlight(hoveredCell);
            HideTooltip();

            showingTooltip = false;
            hoveredCell = null;
            timer = 0;
        }

        private bool ValidCell(HexCell hexCell)
        {
            return (hexCell != null && (!hexCell.IsGhostCell || !hexCell.IsHalfOrThirdCell)) ? true : false;
        }

        private void HoverTimerUpdate()
        {
            if (!showingTooltip)
            {
                // Each tick adds one tick's length. At 2 ticks per second and hoverTime 1.5 that
                // is 0.5 per tick, so the tooltip appears on the third tick after the switch. At
                // 10 ticks per second it takes about fifteen ticks.
                timer += 1f/ tickSystemUpdate.GetTicksPerSec;
                if (timer >= hoverTime)
                {
                    showingTooltip = true;
                    ShowTooltip(hoveredCell);
                    ShowHighlight(hoveredCell);
                }
            }
        }
        #endregion

        #region TooltipAndHighlight

        public void ShowTooltipAndHighlight(HexCell hexCell, bool activeState = false)
        {
            // activeState defaults to false, which stops hover ticks from replacing or resetting
            // this tooltip until HideTooltipAndHighlight turns them back on.
            IsActive = activeState;
            showingTooltip = true;
            ShowTooltip(hexCell);
            ShowHighlight(hexCell);
        }

        public void HideTooltipAndHighlight(HexCell hexCell, bool activeState = true)
        {
            IsActive = activeState;
            // Hides before clearing showingTooltip, because HideTooltip and HideHighlight act only
            // while it is set.
            HideTooltip();
            HideHighlight(hexCell);
            showingTooltip = false;
        }

        #endregion

        #region Tooltip

        public void ShowTooltip(HexCell hexCell)
        {
            // The tooltip getters read hoveredCell, so it is set before the rows are built.
            hoveredCell = hexCell;
            ShowWorldToolTip(hexCell);
        }

        public void HideTooltip()
        {
            // Hides the panel only when a tooltip is showing, so repeated resets don't clear the
            // rows again.
            if (showingTooltip)
            {
                worldTooltipPanel.HideTooltip();
            }
        }

        private void ShowWorldToolTip(HexCell hexCell)
        {
            // A building takes precedence over a merged building, which takes precedence over the
            // terrain rows. Feature and blocker rows with no type get a null ID, and the panel
            // skips them.
            if (hexCell.BuildingType != BuildingType.None)
            {
                worldTooltipPanel.ShowTooltip(new List<TooltipInstance>
                {
                    new TooltipInstance(TooltipType.Building, GetBuildingLocaID(), GetBuildingSprite()),
                }, GetPosition(hexCell));
            }
            else if (hexCell.MergedBuildingType != TerraScape.Configs.MergedBuildingType.None)
            {
                worldTooltipPanel.ShowTooltip(new List<TooltipInstance>
                {
                    new TooltipInstance(TooltipType.MergedBuilding, GetMergedBuildingLocaID(), GetMergedBuildingSprite()),
                }, GetPosition(hexCell));
            }
            else
            {
                worldTooltipPanel.ShowTooltip(new List<TooltipInstance>
                {
                    new TooltipInstance(TooltipType.Biome, GetBiomeLocaID(), GetBiomeSprite()),
                    new TooltipInstance(TooltipType.Feature, GetFeatureLocaID(), GetFeatureSprite()),
                    new TooltipInstance(TooltipType.Blocker, GetBlockerLocaID(), GetBlockerSprite())
                }, GetPosition(hexCell));

            }

        }

        private Vector2 GetPosition(HexCell hexCell)
        {
            if (tooltipPositionType == TooltipPositionType.HexCellWorldPosition)
                return mainCamera.WorldToScreenPoint(hexCell.WorldPosition);
            else if (tooltipPositionType == TooltipPositionType.StaticMousePosition || tooltipPositionType == TooltipPositionType.UpdateMousePosition)
            {
                if (PlayerInput.CurrentMouse != null)
                {
                    return PlayerInput.CurrentMouse.position.ReadValue();
                }
                return Input.mousePosition;
            }
            return Vector2.zero;
        }
        #endregion

        #region Highlight
        public void ShowHighlight(HexCell hexCell)
        {
            // Coroutines can't start on an inactive object, so nothing is highlighted then.
            if (!gameObject.activeInHierarchy)
                return;

            if (highlightType == HighlightType.NONE || hexCell == null)
                return;

            if (highlightType == HighlightType.ProjectedOutline)
            {
                ProjectedHighlight(hexCell);
            }
            else if (highlightType == HighlightType.HexcellHighlight)
            {
                StartCoroutine(HighlightFade(hexCell, highlightFadeInTime, true));
            }
        }

        private void ProjectedHighlight(HexCell hexCell)
        {
            // The outline object is created once on first use and then moved to each new cell.
            if (outlineHighlight == null)
            {
                outlineHighlight = Instantiate(outlineHighlightPrefab, hexCell.WorldPosition, Quaternion.identity);
                outlineRenderer = outlineHighlight.GetComponent<MeshRenderer>();
                outlineHighlight.transform.localScale = outlineHighlightScale;
            }
            else
            {
                outlineHighlight.transform.position = hexCell.WorldPosition;
            }

            StartCoroutine(HighlightFade(hexCell, highlightFadeInTime, true)) ;
        }

        public void HideHighlight(HexCell hexCell)
        {
            // Returns when no tooltip is showing, so a cell that never finished its hover delay
            // keeps its highlight state.
            if (!showingTooltip)
                return;

            if (!gameObject.activeInHierarchy || highlightType == HighlightType.NONE || hexCell == null)
                return;

            // Stops any running fade-in, so it can't overwrite the fade-out's colour.
            StopAllCoroutines();

            if (highlightType == HighlightType.ProjectedOutline && outlineHighlight != null)
            {
                StartCoroutine(HighlightFade(hexCell, highlightFadeOutTime, false));
            }
            else if (highlightType == HighlightType.HexcellHighlight)
            {
                StartCoroutine(HighlightFade(hexCell, highlightFadeOutTime, false));
            }
        }

        /// <summary>
        /// Alpha moves linearly between 0 and the colour's alpha over time seconds. With alpha 0.8
        /// and time 0.5, a fade-in reaches 0.4 at 0.25 s. Mathf.Lerp clamps, so the last frame
        /// lands exactly on the target. With time 0 the loop doesn't run: a fade-in stays at alpha
        /// 0 and a fade-out goes straight to HighlightStop.
        /// </summary>
        private System.Collections.IEnumerator HighlightFade(HexCell hexCell, float time, bool state)
        {
            float timer = 0;
            // Sets the starting colour before the first frame, so the highlight doesn't flash at
            // the old alpha.
            HighlightFadeStart(hexCell, highlightColor, state);
            while (timer < time)
            {
                timer += Time.deltaTime;

                float f = 0;
                if (state)
                {
                    f = Mathf.Lerp(0, highlightColor.a, timer / time);
                }
                else
                {
                    f = Mathf.Lerp(highlightColor.a, 0, timer / time);
                }

                HighlightUpdate(hexCell, new Color(highlightColor.r, highlightColor.g, highlightColor.b, f));
                yield return null;
            }
        
            // Only a fade-out turns the highlight off at the end. A fade-in leaves it on at full
            // alpha.
            if(!state)
                HighlightStop(hexCell);
        }

        private void HighlightFadeStart(HexCell hexCell, Color fadeColor, bool state)
        {
            if (highlightType == HighlightType.HexcellHighlight)
            {
                if (!state)
                {
                    hexCell.Highlight(true, fadeColor);
                }
                else
                {
                    hexCell.Highlight(true, new Color(fadeColor.r, fadeColor.g, fadeColor.b,0));
                }
            }
            else if (highlightType == HighlightType.ProjectedOutline)
            {
                if (!state)
                {
                    outlineRenderer.material.color = fadeColor;
                }
                else
                {
                    // Turns the outline back on, since a fade-out leaves it hidden.
                    outlineHighlight.SetActive(true);
                    outlineRenderer.material.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
                }
            }
        }

        private void HighlightUpdate(HexCell hexCell, Color fadeColor)
        {
            if (highlightType == HighlightType.HexcellHighlight)
            {
                hexCell.Highlight(true, fadeColor);
            }
            else if (highlightType == HighlightType.ProjectedOutline)
            {
                outlineRenderer.material.color = fadeColor;
            }
        }

        private void HighlightStop(HexCell hexCell)
        {
            if (highlightType == HighlightType.HexcellHighlight)
            {
                hexCell.Highlight(false, highlightColor);
            }
            else if (highlightType == HighlightType.ProjectedOutline)
            {
                // The outline object is hidden, not destroyed, so ProjectedHighlight can reuse it.
                outlineHighlight.SetActive(false);
            }
        }
        #endregion

        #region TooltipValues

        /// <summary>
        /// These getters read hoveredCell. ShowTooltip sets hoveredCell to the cell it is given,
        /// so a code-driven ShowTooltipAndHighlight shows that cell's data.
        /// </summary>
        private string GetBiomeLocaID()
        {
            // Biome text comes from the biome type itself rather than from the config entry.
            return hoveredCell.CurrentBiome.ToTooltipLocaId();
        }

        public Sprite GetBiomeSprite()
        {
            return Configurations._configs.mapBiomes.GetBiomeByType(hoveredCell.CurrentBiome).image;
        }

        public Sprite GetBuildingSprite()
        {
            return Configurations._configs.buildings.GetBuildingByType(hoveredCell.BuildingType).image;
        }

        private string GetBuildingLocaID()
        {
            return Configurations._configs.buildings.GetBuildingByType(hoveredCell.BuildingType).tooltipLoca;
        }

        public Sprite GetMergedBuildingSprite()
        {
            return Configurations._configs.mergedBuildings.GetMergedBuildingByType(hoveredCell.MergedBuildingType).image;
        }

        private string GetMergedBuildingLocaID()
        {
            return Configurations._configs.mergedBuildings.GetMergedBuildingByType(hoveredCell.MergedBuildingType).tooltipLoca;
        }

        public Sprite GetFeatureSprite()
        {
            // A cell without a feature gets no icon, and GetFeatureLocaID returns null for it, so
            // the panel leaves that row hidden.
            if (hoveredCell.CurrentFeatureType == HexCellFeature.None)
                return null;

            return Configurations._configs.mapFeatures.GetMapFeatureByType(hoveredCell.CurrentFeatureType).image;
        }

        private string GetFeatureLocaID()
        {
            return hoveredCell.CurrentFeatureType != HexCellFeature.None ? hoveredCell.CurrentFeatureType.ToTooltipLocaId() : null;
        }

        private string GetBlockerLocaID()
        {
            // A null ID for a cell without a blocker makes the panel skip the blocker row.
            return hoveredCell.BlockerType != HexCellFeature.None ? hoveredCell.BlockerType.ToTooltipLocaId() : null;
        }

        public Sprite GetBlockerSprite()
        {
            if (hoveredCell.BlockerType == HexCellFeature.None)
                return null;

            return Configurations._configs.mapFeatures.GetMapFeatureByType(hoveredCell.BlockerType).image;
        }

        #endregion


    }
}
