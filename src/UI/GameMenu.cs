/*
 * Acts as the central access point for the in-game HUD. It holds inspector references to the
 * individual panels and forwards most calls one-to-one to them, so callers reach every panel
 * through this single component. Its own logic is small. Escape closes one UI layer per press in a
 * fixed priority order. Pausing hides or restores the in-game panels unless the game is over. A
 * switch hides every element in toggableUIContent, and the deck and buildings panels are disabled
 * while the console is open. Start activates the overlay and initializes the world tooltip system,
 * but the glossary is initialized only when Initialize is called.
 */
using TerraScape.Configs;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using TerraScape.Loca;
using TerraScape.Settings;
using System;
using TerraScape.Gameplay;
using TerraScape.Networking;

namespace TerraScape.UI
{

    /// <summary>
    /// Unity adds a Canvas and a CanvasGroup when this component is attached; the canvas field is
    /// read for the scale factor.
    /// </summary>
    [RequireComponent(typeof(Canvas), typeof(CanvasGroup))]
    public class GameMenu : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private EscMenuPanel escMenuPanel;
        [SerializeField] private ConsolePanel consolePanel;
        [SerializeField] private PointsManager pointsManager;
        [SerializeField] private IngameMultiplayerPanel ingameMultiplayerPanel;
        [SerializeField] private DecksPanel decksPanel;

        [SerializeField] private BuildingsPanel buildingsPanel;
        /// <summary>
        /// FormerlySerializedAs lets Unity load a value stored under the name given in the
        /// attribute into this field.
        /// </summary>
        [FormerlySerializedAs("tooltipPanel")][SerializeField] private CardInfoPanel infoPanel;
        [SerializeField] private DeckProgressPanel deckProgressPanel;
        [SerializeField] private GlossaryPanel glossaryPanel;
        [FormerlySerializedAs("challengeNamePanel")][SerializeField] private ChallengeInfoPanel challengeInfoPanel;
        [SerializeField] private TooltipPanel tooltipPanel;
        [SerializeField] private WorldTooltipPanel worldTooltipPanel;
        [SerializeField] private WorldTooltipSystem worldTooltipSystem;
        [SerializeField] private TutorialPanel tutorialPanel;
        [FormerlySerializedAs("unlockDeckNotification")][SerializeField] private UnlockDeckAndBuildingNotification unlockDeckAndBuildigNotification;
        [SerializeField] private UpgradeKeepNotification upgradeKeepNotification;
        [SerializeField] private OverlayPanel overlay;
        [SerializeField] private NotificationHistory notificationHistory;
        [SerializeField] private MapRatingPanel mapRatingPanel;
        [SerializeField] private DeckButtonPanel deckButtonPanel;
        /// <summary>
        /// Public as well as serialized, so other code reads the pooling system straight from this
        /// field rather than through a forwarding method.
        /// </summary>
        [SerializeField][FormerlySerializedAs("pointsLabelPoolingSystem")] public InWorldUiPoolingSystem inWorldUiPoolingSystem;
        [SerializeField] private Objectives.ObjectivePanel objectivePanel;
        public EscMenuPanel EscMenuPanel => escMenuPanel;
        /// <summary>
        /// Resolved through escMenuPanel on each access, so it follows whatever settings panel that
        /// menu holds.
        /// </summary>
        public SettingsPanel SettingsPanel => escMenuPanel.SettingsPanel;


        /// <summary>
        /// Elements switched on and off together by ToggleShowAllUIElements; unassigned entries are
        /// skipped there.
        /// </summary>
        [SerializeField] RectTransform[] toggableUIContent;
        /// <summary>
        /// Starts true. OnEsc checks it before anything else, so Escape first restores hidden UI.
        /// </summary>
        private bool showAllUIElements = true;

        /// <summary>
        /// Exposes the canvas scale factor so callers can convert between screen and canvas units.
        /// </summary>
        public float GetCanvasScaleFactor { get { return canvas.scaleFactor; } }
        public bool isConsoleActive { get { return consolePanel.isActive; } }

        private void Start()
        {
            // The overlay is activated at start; StartOverlayFade later fades it out.
            overlay.ActivateContent(true, null, true);
            worldTooltipSystem.Initialize();
        }

        /// <summary>
        /// Must be called by the owner separately from Start; it is the only place the glossary
        /// panel is initialized.
        /// </summary>
        public void Initialize()
        {
            glossaryPanel.Initialize();
        }


        public void OnClick()
        {
        }

        /// <summary>
        /// Handles one layer per press, in order: hidden UI is restored, an open console is closed,
        /// an open esc dialog is hidden, open settings are closed, and only then is pause toggled.
        /// For example, with the console open and settings showing, the first press closes the
        /// console and a second press closes settings.
        /// </summary>
        public void OnEsc()
        {
            if (!showAllUIElements)
            {
                ToggleShowAllUIElements();
                return;
            }

            if (consolePanel.isActive)
            {
                ToggleConsoleView(ConsoleView.inactive);
                return;
            }

            if (escMenuPanel.isDialogActive)
            {
                escMenuPanel.HideDialog();
            }
            else if (escMenuPanel.isSettingsPanelActive)
            {
                escMenuPanel.ActivateSettingsPanel(false);
            }
            else
            {
                TogglePause();
            }
        }

        public void TogglePause()
        {
            // Pausing is owned by GameManager; any change to the panels is expected to arrive back
            // through SetPaused.
            GameManager.TogglePause();
        }

        /// <summary>
        /// With controlEscPanel false the esc menu is left as it is. In-game panels come back only
        /// when unpausing and the game is not over, so paused=false with isOver true still passes
        /// false.
        /// </summary>
        public void SetPaused(bool paused = true, bool controlEscPanel = true)
        {
            if (controlEscPanel)
            {
                escMenuPanel.ActivateMenuPanel(paused);
            }
            ToggleIngamePanels(!paused && !CurrentSettings.isOver);
        }

        public void StartOverlayFade()
        {
            overlay.StartFadeOut();
        }

        #region MapRating

        /// <summary>
        /// ToggleIngamePanels returns early while CurrentSettings.isOver is set, so in that state
        /// only the rating panel changes.
        /// </summary>
        public void ShowGameOverPanel(int mapPoints, bool show = true)
        {
            mapRatingPanel.OpenPanelGameOver();
            ToggleIngamePanels(show);
        }

        /// <summary>
        /// Unlike ToggleIngamePanels this has no isOver guard, so it also hides everything after
        /// the game has ended.
        /// </summary>
        public void HideInGamePanels()
        {
            buildingsPanel.ActivateContent(false);
            deckProgressPanel.ActivateContent(false);

            unlockDeckAndBuildigNotification.HideNotification();
            upgradeKeepNotification.HideNotification();

            mapRatingPanel.ShowPanel(false);
            decksPanel.ShowSelectionPanel(false, false);

            HintSystem.GlobalHintManager.SetTooltipPanelState(false);
        }

        /// <param name="active">Toggles all ingame panels, if pauseMenu is active</param>
        public void ToggleIngamePanels(bool active)
        {
            // Once the game is over the in-game panels are no longer switched here;
            // HideInGamePanels covers that case.
            if (CurrentSettings.isOver)
            {
                return;
            }

            buildingsPanel.ActivateContent(active);
            deckProgressPanel.ActivateContent(active);


            // Notifications are hidden when turning panels on as well as off; they are not
            // restored on unpause.
            unlockDeckAndBuildigNotification.HideNotification();
            upgradeKeepNotification.HideNotification();

            // If map rating panel is active, activate/deactivate it based on ingame panels
            mapRatingPanel.ShowPanel(active && mapRatingPanel.isActive);
            // Show deck selectionn, if deckselection was triggered during pause

            decksPanel.ShowSelectionPanel((active && Game.currentGame.deckSelectionTriggered), false);

            // The global hint tooltips follow the same active state as the panels.
            HintSystem.GlobalHintManager.SetTooltipPanelState(active);
        }

        /// <summary>
        /// Switches whole GameObjects rather than panel content, and includes the glossary and
        /// notification history, which ToggleIngamePanels does not touch.
        /// </summary>
        public void ShowIngamePanels(bool active)
        {
            glossaryPanel.gameObject.SetActive(active);
            notificationHistory.gameObject.SetActive(active);
            buildingsPanel.gameObject.SetActive(active);
            deckProgressPanel.gameObject.SetActive(active);
        }

        #endregion

        public void ToggleShowAllUIElements()
        {
            // Each call flips the flag, so two calls return every element to its previous state.
            showAllUIElements = !showAllUIElements;

            foreach(var element in toggableUIContent)
            {
                if(element != null)
                    element.gameObject.SetActive(showAllUIElements);
            }
            
        }

        #region Console
        public void ToggleNextConsoleView()
        {
            consolePanel.ToggleNextView();
            // Interactability is read after the toggle, so the card panels are locked exactly
            // while the resulting view is active.
            SetComponentsInteractable(!consolePanel.isActive);
        }

        /// <summary>
        /// Card panels become non-interactable while the console is open.
        /// </summary>
        public void ToggleConsoleView(ConsoleView view)
        {
            consolePanel.ToggleView(view);
            SetComponentsInteractable(!consolePanel.isActive);
        }

        public void ProcessConsoleInput()
        {
            consolePanel.ProcessConsoleInput();
        }

        public void ClearConsole()
        {
            consolePanel.ClearConsole();
        }

        public void AppendToConsoleOutput(string text)
        {
            consolePanel.AppendToConsoleOutput(text);
        }

        public void WaitForYNInput(string text, Action callbackYes = null, Action callbackNo = null)
        {
            // The yes/no callbacks are handed to the console, which owns when and whether they
            // run.
            consolePanel.WaitForYNInput(text, callbackYes, callbackNo);
        }

        public void NavigateTroughConsoleHistory(ConsoleHistoryNavigation direction)
        {
            // Direction is passed through; moving within the history is handled by the console
            // panel.
            consolePanel.NavigateTroughHistory(direction);
        }

        #endregion

        #region Notifications

        public NotificationHistoryPanel GetNotificationHistoryPanel()
        {
            return notificationHistory.GetNotificationHistoryPanel;
        }

        public void OnHideNotification()
        {
            // Hides at most one notification per call, and the deck/building unlock notification
            // takes precedence. If neither is hideable, nothing happens.
            if (unlockDeckAndBuildigNotification.isHideable)
            {
                unlockDeckAndBuildigNotification.HideNotification();
            }
            else if (upgradeKeepNotification.isHideable)
            {
                upgradeKeepNotification.HideNotification();
            }
        }

        public void OnHideNotificationFilters()
        {
            notificationHistory.HideNotificationFilters();
        }

        public void PauseNotifications(bool state)
        {
            // Forwards the pause flag to the notification history, which decides what pausing
            // means for its entries.
            this.notificationHistory.IsPaused = state;
        }

        public void AddKeepHasBeenUpgradedNotificationEntry(int level)
        {
            upgradeKeepNotification.KeepHasBeenUpgradedNotificationEntry(level);
        }

        public void TriggerDeckUnlockNotifications(List<DeckType> newlyUnlockedDecks)
        {
            notificationHistory.TriggerDeckUnlockNotifications(newlyUnlockedDecks);
        }

        public void TriggerBuildingUnlockNotification(DeckType deckType,int deckLevel,List<BuildingType> newlyUnlockedBuildings)
        {
            notificationHistory.TriggerBuildingUnlockNotification(deckType,deckLevel,newlyUnlockedBuildings);
        }

        public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
        {
            notificationHistory.TriggerKeepUpgradeNotification(keepUpgradeStep);
        }


        public int GetUpgradeKeepNotificationLevel()
        {
           return upgradeKeepNotification.KeepUpgradeNotificationLevel;
        }

        public bool IsAnyNotificationActive()
        {
            return unlockDeckAndBuildigNotification.isActive || upgradeKeepNotification.isActive;
        }

        public bool IsNotificationActive(int type)
        {
            // Type codes: 0 means either notification, 1 the deck/building unlock notification and
            // 2 the keep upgrade notification. Any other value returns false.
            if(type == 0)
            {
                return IsAnyNotificationActive();
            }
            else if(type == 1)
            {
                return unlockDeckAndBuildigNotification.isActive;
            }
            else if(type == 2)
            {
                return upgradeKeepNotification.isActive;
            }
            return false;
        }

        public void SetUpgradeKeepNotificationPanelLevel(int level)
        {
            // Sets the level shown by the keep upgrade panel directly;
            // GetUpgradeKeepNotificationLevel reads the same property back.
            upgradeKeepNotification.KeepUpgradeNotificationLevel = level;
        }

        public void AddNotificationEntry(NotificationType notificationType, string locaID, params LocaTag[] locaParams)
        {
            notificationHistory.AddNotificationEntry(notificationType, locaID, locaParams);
        }

        public void AddNotificationsEntries(List<NotificationEntryData> notificationEntryDatas)
        {
            // Reads Count before the loop, so a null list throws here before any entry is added.
            Debug.Log("Notification Entries Loading Instance: "+ notificationEntryDatas.Count);
            foreach (var notificationEntryData in notificationEntryDatas)
            {
                // Entries are added one by one in list order.
                notificationHistory.AddNotificationEntry(notificationEntryData);
            }
        }

        public void InitNotificationPanel()
        {
            notificationHistory.GetNotificationHistoryPanel.Init();
        }

        public void ToggleNotificationPanel()
        {
            notificationHistory.ToggleNotificationPanel();
        }

        public void AddMergedBuildingNotificationEntry(MergedBuilding mergedBuilding)
        {
             // The message key comes from the merged-building configuration, and the building's
             // loca is inserted as a single white building-style tag.
             AddNotificationEntry(NotificationType.General
                ,Configurations._configs.mergedBuildings.GetMergeNotificationLocaID
                ,new LocaTag[]{new LocaTagStyle(mergedBuilding.mergedBuildingLoca,LocaTagType.Building,Color.white,true)});
        }
        #endregion

        /// <summary>
        /// Only the deck selection and buildings panels are affected; other panels keep their
        /// interactability.
        /// </summary>
        public void SetComponentsInteractable(bool interactible)
        {
            decksPanel.SetInteractable(interactible);
            buildingsPanel.SetInteractable(interactible);
        }

        #region PointsPanele

        public void SetDeckAndKeepButtonEnabled(bool enabled = true)
        {
            // Both buttons get the same enabled state and no click callback.
            EnableKeepUpgradeButton(enabled, null);
            EnableDeckSelectionButton(enabled, null);
        }

        public void EnableDeckSelectionButton(bool enabled = true, Action onClicked = null)
        {
            pointsManager.SetDeckButtonInteractable(enabled);
        }

        public void SetLeftDeckSelections(int leftDeckSelections)
        {
            // The remaining deck selections are shown as the deck button's counter.
            pointsManager.SetDeckButtonCount(leftDeckSelections);
        }

        public void EnableKeepUpgradeButton(bool enabled = true, Action onClicked = null)
        {
            pointsManager.SetKeepButtonInteractable(enabled);
        }

        public bool IsKeepButtonActive()
        {
            return pointsManager.IsKeepButtonActive();
        }

        public void SetKeepLevelButton(int level)
        {
            pointsManager.SetKeepButtonCounter(level);
        }

        public void SetKeepFocusButton(bool enabled)
        {
            pointsManager.SetKeepFocusButton(enabled);
        }

        public void UpdateKeepProgress(int playerLevel, int prevKeepUpgradeLevel, int nextKeepUpgradeLevel)
        {
            pointsManager.UpdateKeepProgress(playerLevel, prevKeepUpgradeLevel, nextKeepUpgradeLevel);
        }

        public void SetKeepProgress(float progress)
        {
            pointsManager.SetKeepProgress(progress);
        }
        #endregion

        #region DeckSelection

        public void ShowDeckSelection(List<DeckType> decks,List<DeckType> newlyUnlockedDecks = null, List<DeckType> newlyUnlockedBuildingDecks = null,
            List<DeckType> currentNewlyUnlockedDecks = null, List<DeckType> currentNewlyUnlockedBuildingDecks = null)
        {
            // A null or empty deck list leaves the selection panel untouched. Otherwise the panel
            // is shown before its decks are added.
            if (decks != null && decks.Count > 0)
            {
                decksPanel.ShowSelectionPanel(true);
                decksPanel.AddDeckSelection(decks, newlyUnlockedDecks, newlyUnlockedBuildingDecks,currentNewlyUnlockedDecks,currentNewlyUnlockedBuildingDecks);
            }
        }

        public void HideNewDeckSelection()
        {
            decksPanel.ShowSelectionPanel(false);
        }

        public void SelectDeck(int index)
        {
            decksPanel.SelectDeck(index);
        }

        public void DeckButtonPanelSelect()
        {
            deckButtonPanel.SelectButton();
        }

        public bool IsDeckSelectionActive()
        {            
            return decksPanel.isActive;
        }

        #endregion

        #region BuildingSelection

        public void AddDeck(DeckType type, int previousDeckThreshhold, int currentDeckThreshhold,List<DeckBuilding> deckBuildings, bool isNewlyUnlockedDeck = false, List<BuildingType> newlyUnlockedBuildingsInDeck = null)
        {
            // The deck type is only checked against the configuration. The buildings shown are the
            // deckBuildings passed in, and nothing happens if no configured deck matches.
            var currentDeck = Configurations._configs.decks.GetDeckByType(type);
            if (currentDeck != null)
            {
                buildingsPanel.AddDeckBuildings(deckBuildings,isNewlyUnlockedDeck,newlyUnlockedBuildingsInDeck);
                // Every method in this region that adds or sets cards also activates the buildings
                // panel content afterwards.
                buildingsPanel.ActivateContent(true);
            }
        }

        public void AddBuilding(DeckBuilding deckBuilding)
        {
            buildingsPanel.AddDeckBuilding(deckBuilding,false);
            buildingsPanel.ActivateContent(true);
        }

        public void AddBuildings(List<DeckBuilding> deckBuildings)
        {
            buildingsPanel.AddDeckBuildings(deckBuildings);
            buildingsPanel.ActivateContent(true);
        }

        public void SetCurrentSelectableBuildings(List<DeckBuilding> buildings)
        {
            buildingsPanel.SetCurrentSelectableBuildings(buildings);
            buildingsPanel.ActivateContent(true);
        }

        public void SetCurrentSelectableExtraCards(List<CardStack> extraCards)
        {
            buildingsPanel.SetCurrentSelectableExtraCards(extraCards);
            buildingsPanel.ActivateContent(true);
        }

        public void AddExtraCards(List<CardStack> extraCards)
        {
            buildingsPanel.AddExtraCards(extraCards);
            buildingsPanel.ActivateContent(true);
        }

        public BuildingCardButton GetBuildingCardButtonByIndex(int index)
        {
            return buildingsPanel.GetBuildingCardButtonByIndex(index);
        }

        /// <summary>
        /// Unlike GetBuildingCardButtonByIndex, this looks the button up by its sorted position and
        /// returns the general CardButton type.
        /// </summary>
        public CardButton GetBuildingCardButtonBySortedIndex(int index)
        {
            return buildingsPanel.GetCardButtonBySortedIndex(index);
        }

        public void ReduceBuildingCount(BuildingType type)
        {
            buildingsPanel.ReduceBuildingCount(type);
        }

        public void ReduceExtraCardCount(ExtraCardType type)
        {
            buildingsPanel.ReduceExtraCardCount(type);
        }

        public void DeselectCurrentCardButton()
        {
            // Clears the current card selection in the buildings panel.
            buildingsPanel.DeselectCurrentButtonCard();
        }

        public void SelectBuildingCardButtonByType(BuildingType type, bool selected = true)
        {
            buildingsPanel.SelectBuildingButtonCardByType(type, selected);
        }

        public void SelectExtraCardButtonByType(ExtraCardType type, bool selected = true)
        {
            buildingsPanel.SelectExtraButtonCardByType(type, selected);
        }

        public void ShowBuildingInfo(BuildingType type, Vector3 position)
        {
            // The position is handed to the info panel for placing the info view.
            infoPanel.ShowBuildingInfo(type, position);
        }

        public void ShowExtraCardInfo(ExtraCardType type, Vector3 position)
        {
            infoPanel.ShowExtraCardInfo(type, position);
        }

        public void ShowDeckInfo(DeckType type, Vector3 position)
        {
            infoPanel.ShowDeckCategoryInfo(type, position);
        }

        public void HideBuildingInfo(BuildingType type)
        {
            infoPanel.HideBuildingInfo(type);

            foreach (BulidingPanelButton buildingPanelButton in buildingsPanel.BuildingCardButtons)
            {
                if (buildingPanelButton.button.isSelected || buildingPanelButton.button.isHovered)
                {
                    break;
                }
            }
        }

        public void HideExtraCardInfo(ExtraCardType type)
        {
            infoPanel.HideExtraCardInfo(type);
        }

        public void HideDeckInfo(DeckType type)
        {
            infoPanel.HideDeckInfo(type);
        }

        public void HideInfo()
        {
            // HideInfo and TryHideInfo both go to the info panel, which decides whether the info
            // view is actually hidden.
            infoPanel.HideInfo();
        }

        public void TryHideInfo()
        {
            infoPanel.TryHideInfo();
        }
        #endregion

        #region PointPanel

        public void InitializePointsPanel(int startPoints, int level, Action<int> onProgressBarFilledCallback = null)
        {
            // The progress callback receives an int from the points manager when a progress bar
            // fills.
            pointsManager.Initialize(startPoints, level, onProgressBarFilledCallback);
        }

        public void SetTargetMapPoints(int points)
        {
            pointsManager.SetTargetMapPoints(points);
        }

        public void SetCurrentPoints(int points, bool animate = true, Action callback = null)
        {
            // With animate true the points change is animated, and the callback is passed to the
            // points manager along with it.
            pointsManager.SetCurrentPoints(points, animate, callback);
        }

        public void SetCurrentDeckThreshhold(int previousDeckThreshhold, int currentDeckThreshhold)
        {
        }

        public void SetPreviewPoints(int previewPoints)
        {
            // The preview value goes to the deck preview on the points manager.
            pointsManager.SetDeckPreviewPoints(previewPoints);
        }

        #endregion

        #region DeckProgress

        public DeckProgress AddDeckProgress(DeckLevel deckLevel)
        {
            // Returns the DeckProgress created by the deck progress panel so the caller can keep a
            // reference to it.
            return deckProgressPanel.AddDeckProgress(deckLevel);
        }

        public DeckProgress GetDeckProgressByType(DeckType deckType)
        {
            return deckProgressPanel.GetDeckProgressByType(deckType);
        }

        public DeckProgress GetActiveDeckProgressByType(DeckType deckType)
        {
            return deckProgressPanel.GetActiveDeckProgressByType(deckType);
        }

        public List<DeckProgress> GetActiveDeckProgresses()
        {
            return deckProgressPanel.GetActiveDeckProgresses();
        }

        public void UpdateDeckProgress(DeckLevel deckLevel, bool withAnimation = true)
        {
            deckProgressPanel.UpdateDeckProgress(deckLevel, withAnimation);
        }

        public bool IsDeckButtonProgressUpdating()
        {
            // Reports the deck button panel's progress bar, not the deck progress panel.
            return deckButtonPanel.IsProgressBarUpdating;
        }
        #endregion

        #region Tooltip

        public void ShowTooltip(string locaId, Vector2 position, int points = 0)
        {
            // points defaults to 0 and is passed to the tooltip along with the loca key and
            // position.
            tooltipPanel.ShowTooltip(locaId, position, points);
        }

        public void HideTooltip(string locaId = null)
        {
            // A null locaId is passed through unchanged; the tooltip panel decides what that
            // hides.
            tooltipPanel.HideTooltip(locaId);
        }

        public void ShowWorldTooltip(List<WorldTooltipSystem.TooltipInstance> tooltipInstances, Vector2 position)
        {
            worldTooltipPanel.ShowTooltip(tooltipInstances, position);
        }

        public void HideWorldTooltip()
        {
            worldTooltipPanel.HideTooltip();
        }

        public void ShowWorldTooltipAndHighlight(Map.HexCell hexCell, bool activeState)
        {
            // Goes to the world tooltip system rather than the world tooltip panel, so the cell
            // highlight is handled as well as the tooltip.
            worldTooltipSystem.ShowTooltipAndHighlight(hexCell, activeState);
        }

        public void HideWorldTooltipAndHighlight(Map.HexCell hexCell, bool activeState)
        {
            worldTooltipSystem.HideTooltipAndHighlight(hexCell, activeState);
        }

        #endregion

        #region Multiplayer

        public void ShowMultiplayerPanel(bool show = true)
        {
            // Shows or hides the whole in-game multiplayer panel content.
            ingameMultiplayerPanel.SetContentActive(show);
        }

        public void ShowOthersPlayersTurnOverlay(bool show = true)
        {
            ingameMultiplayerPanel.ShowOthersPlayersTurnOverlay(show);
        }

        public void ShowOwnTurnOverlay(bool show = true)
        {
            ingameMultiplayerPanel.ShowOwnTurnOverlay(show);
        }

        public void SetPlayersTurn(string playerId)
        {
            ingameMultiplayerPanel.SetPlayersTurn(playerId);
        }

        public void SetNextTurnButtonInteractable(bool interactible = true)
        {
            ingameMultiplayerPanel.SetNextTurnButtonInteractable(interactible);
        }

        public void SetNextTurnButtonActive(bool active = true)
        {
            ingameMultiplayerPanel.SetNextTurnButtonActive(active);
        }

        public void SetPlayerHasLost(string playerId, bool hasLost)
        {
            ingameMultiplayerPanel.SetPlayerHasLost(playerId, hasLost);
        }

        public void CreateOrUpdatePlayersPoints(NetworkPlayer.NetworkPlayerData playerData, int currentPoints, bool isLocalPlayer,bool hasLost)
        {
            // Forwards to the multiplayer panel, which creates a player's points entry or updates
            // it.
            ingameMultiplayerPanel.CreateOrUpdateUpdatePlayerPoints(playerData, currentPoints, isLocalPlayer, hasLost);
        }

        public void UpdatePlayers(List<NetworkPlayer> players)
        {
            ingameMultiplayerPanel.UpdatePlayers(players);
        }

        public void ShowMultiplayerGameOverPanel(List < NetworkPlayer> players)
        {
            // The player list is handed to the multiplayer panel to build its game-over view.
            ingameMultiplayerPanel.ShowMultiplayerGameOverPanel(players);
        }

        #endregion
        #region MapRanking
        public void InitializeMapRatingPanel(bool enableRating = true)
        {
            // enableRating defaults to true and is passed to the map rating panel's Init.
            mapRatingPanel.Init(enableRating);
        }

        public void ShowMapRatingPanel(bool show = true)
        {
            mapRatingPanel.ShowPanel(show);
        }

        public MapRanking HighestMapRanking()
        {
            return mapRatingPanel.HighestMapRanking;
        }

        public bool GetMapRatingPanelState()
        {
            return mapRatingPanel.isActive;
        }

        public void TryUpdateAndOpenMapRatingPanel()
        {
            // The map rating panel decides whether to update the rating and open itself.
            mapRatingPanel.TryUpdateRatingAndOpenPanel();
        }

        public bool ShownGameOverPanel()
        {
            return mapRatingPanel.ShownGameOverPanel;
        }

        public void SetShownGameOverPanel(bool state)
        {
            // Stored on the map rating panel and read back by ShownGameOverPanel.
            mapRatingPanel.ShownGameOverPanel = state;
        }

        public Objectives.ObjectivePanel GetObjectivePanel()
        {
            // Returns the serialized reference itself so callers work on the objective panel
            // directly.
            return objectivePanel;
        }

        public void SetChallengeInfo(Challenge challenge)
        {
            challengeInfoPanel.SetChallengeInfo(challenge);
        }

        public bool GetGlossaryPanelState()
        {
            return glossaryPanel.isActive;
        }
        #endregion
    }
}
