/*
 * Runs one local game session on a hex grid: it starts networking as a host, sets up the menu for
 * the current game mode, builds the map and then restores the saved buildings, merged buildings
 * and extras onto it. During play it holds the selected building or extra card together with a
 * preview object that follows the hovered cell and is tinted or hidden according to whether the
 * cell can take it. TryBuild then spawns the object and updates the local NetworkPlayer's points,
 * levels, decks, keep and merged buildings, and starts the points animations. Startup runs through
 * Initialize, InitializeNetwork and InitializeLocalPlayer, then a coroutine that waits one frame
 * before setting up the UI and map; the grid's completion callback finally unpauses the game. The
 * selection fields, currentPreview, previewRangeCoordinates and rollNewRandomDecks are shared by
 * many methods, so they must be changed together to keep preview, menu and player state in step.
 */
using DG.Tweening;
using kcp2k;
using Mirror;
using MyBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using TerraScape.Animations;
using TerraScape.Audio;
using TerraScape.Buildings;
using TerraScape.Configs;
using TerraScape.HintSystem;
using TerraScape.Map;
using TerraScape.Map.Editor;
using TerraScape.Networking;
using TerraScape.Optimizations;
using TerraScape.Settings;
using TerraScape.UI;
using TerraScape.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace TerraScape.Gameplay
{
    /// <summary>
    /// Scene component that owns the session; nearly every gameplay method reads localPlayer and
    /// gameMenu, so both must be set before building, deck or keep methods run.
    /// </summary>
    public class Game : MonoBehaviour
    {
        /// <summary>
        /// Static access to the Game that registered first in Awake; a later Game instance does not
        /// replace it.
        /// </summary>
        public static Game currentGame
        {
            get
            {
                return _game;
            }
        }
        /// <summary>
        /// Assigned only in Awake, and only while it is still null.
        /// </summary>
        private static Game _game;

        /// <summary>
        /// Replaced by GameData.loadedData in StartLocalGame, so the serialized value only matters
        /// until then.
        /// </summary>
        [SerializeField]
        GameData gameData = default;

        [Header("Networking")]
        [SerializeField] Mirror.NetworkManager networkManagerPrefab = default;
        /// <summary>
        /// Spawned by InitializeNetwork on every call.
        /// </summary>
        [SerializeField] GameNetworking gameNetworkingPrefab = default;
        /// <summary>
        /// Most methods dereference this without a null check; only EndLocalPlayerNextTurn and
        /// CheckAndHandleGameOverState guard against it being null.
        /// </summary>
        public NetworkPlayer localPlayer;

        [Header("World")]
        [SerializeField] public HexGrid hexGrid = default;

        [Header("Buildings")]
        [SerializeField] Transform buildingsContainer = default;

        /// <summary>
        /// Prefab instantiated per build when the placed item has a range greater than zero.
        /// </summary>
        [SerializeField] public PointsAndReachAnimation pointsAndReachAnimation = default;

        [Header("Menu")]
        [SerializeField] public GameMenu gameMenu = default;

        /// <summary>
        /// Chosen in InitializeLocalPlayer from the saved map size and shape; supplies target
        /// points, the multiplayer goal and keep upgrade steps.
        /// </summary>
        public TerraScape.Configs.Map currentMapInfo;
        /// <summary>
        /// Points computed by the last UpdatePreview; Build and BuildExtra award exactly this
        /// value, so it must still be set when AddPoints runs, before DeselectPreview resets it to
        /// 0.
        /// </summary>
        int currentPreviewPoints = 0;

        /// <summary>
        /// At most one of currentBuilding and currentExtraCard is set: each Select method nulls the
        /// other before filling its own.
        /// </summary>
        Building currentBuilding;
        ExtraCard currentExtraCard;
        /// <summary>
        /// Null while nothing is selected; created in CreatePreview and destroyed in
        /// DeselectPreview.
        /// </summary>
        BuildingPreview currentPreview;
        /// <summary>
        /// Applied to the preview at creation and reused as the rotation of the built object.
        /// </summary>
        Rotation currentRotation = 0;

        /// <summary>
        /// Coordinates highlighted by the last preview update; UpdatePreview swaps in a new list
        /// through an out parameter, HidePreview clears the highlights and the list, and
        /// PreparePointsLabels reads it at build time.
        /// </summary>
        List<HexCoordinates> previewRangeCoordinates = new List<HexCoordinates>();
        /// <summary>
        /// Guards HidePreview so its cleanup runs once after each shown preview instead of every
        /// frame.
        /// </summary>
        bool previewIsHidden = true;
        /// <summary>
        /// Filled from hexGrid.GetCellCount when the map completes; GetCoverage divides by the land
        /// plus water counts.
        /// </summary>
        int buildableCells = 0;
        int buildableLandCells = 0;
        int buildableWaterCells = 0;
        Building previousCurrentBuilding;
        /// <summary>
        /// True once the preview has been placed exactly on its target cell, so the snap step runs
        /// once until the preview moves again.
        /// </summary>
        bool previewSnapped;
        /// <summary>
        /// Tracks whether the deck selection panel is open; ToggleDeckSelection flips it and
        /// OnDeckSelected clears it.
        /// </summary>
        public bool deckSelectionTriggered { get; private set; }
        /// <summary>
        /// When true, the next allowed deck selection draws fresh random decks; when false and
        /// decks are already offered, it only checks whether new unlocks are missing from the
        /// offer.
        /// </summary>
        public bool rollNewRandomDecks { get; private set; }
        /// <summary>
        /// Set when a deck has just been chosen and cleared when the selection panel is toggled.
        /// </summary>
        public bool isNewDeckSelection { get; private set; }
        /// <summary>
        /// Relies on Unity's bool conversion of the component, so a destroyed preview reads as
        /// false as well as a null one.
        /// </summary>
        public bool HasBuildingPreview
        {
            get
            {
                return currentPreview;
            }
        }
        public int BuildableCells
        {
            get
            {
                return buildableCells;
            }
        }
        public int BuildableLandCells
        {
            get
            {
                return buildableLandCells;
            }
        }
        public int BuildableWaterCells
        {
            get
            {
                return buildableWaterCells;
            }
        }
        /// <summary>
        /// Deck types unlocked but not yet shown in the selection panel; ToggleDeckSelection drops
        /// the ones it has just shown.
        /// </summary>
        List<DeckType> currentNewlyUnlockedDecks = new List<DeckType>();
        /// <summary>
        /// Decks of newly unlocked buildings, filled by CheckNewlyUnlockedBuildings and trimmed the
        /// same way.
        /// </summary>
        List<DeckType> currentNewlyUnlockedBuildingDecks = new List<DeckType>();

        /// <summary>
        /// Raised by LateStartLocalGame after the UI and map setup calls.
        /// </summary>
        public System.Action onLateStartLocalGame;
        public System.Action onLocalPlayerInitialized;
        public System.Action onGameInitializationComplete;
        public System.Action<DeckType> onDeckUnlocked;
        public System.Action<BuildingType> onBuildingUnlocked;

        LayerMask ignoreInputLayers;

        private void Awake()
        {
            // Only the first Game registers itself; later ones keep running but are not reachable
            // through currentGame.
            if (_game == null)
            {
                _game = this;
            }

            // Creates the network manager from the prefab only when no TerraScape NetworkManager
            // instance is registered, so scene reloads do not stack managers.
            if (TerraScape.Networking.NetworkManager._networkManager == null)
            {
                UnityEngine.GameObject.Instantiate(networkManagerPrefab);
            }
        }

        void Start()
        {

        }

        public void Initialize()
        {
            Debug.Log("GAME - Initialize");
            // Falls back to looking up the grid by the scene object name "Hex Grid" when the field
            // was not assigned.
            if (hexGrid == null)
            {
                hexGrid = GameObject.Find("Hex Grid").GetComponent<HexGrid>();
            }

            // The game stays paused until OnMapCreationCompleted unpauses it after the map and
            // buildings exist.
            GameManager.SetPaused(true);

            // Complement of the UI layer bit: if UI were layer 5, 1 << 5 is 32 and the mask keeps
            // every bit except bit 5.
            ignoreInputLayers = ~(1 << LayerMask.NameToLayer("UI"));

            // The settings panel is initialized first because applying the settings uses its audio
            // mixer.
            gameMenu.SettingsPanel.Intitialize();
            CurrentSettings.ApplyAllCurrentSettings(gameMenu.SettingsPanel.audioMixer);
            
            // Networking starts last, after the grid, pause state and settings are ready.
            InitializeNetwork();
        }

        public void InitializeNetwork()
        {
            Debug.Log("GAME - InitializeNetwork");
            UnityEngine.GameObject.Instantiate(gameNetworkingPrefab);

            // A host is started only when neither client nor server is running; when either is
            // already active, no host is started here.
            if (!NetworkClient.active && !NetworkServer.active)
            {
                Debug.Log("GAME - InitializeNetwork: server not active");
                // Each SocketException stops the host and the KCP server before the next attempt,
                // moving from 7777 to 7778 to 7779; after the third failure the exception is
                // logged and the method returns without a running host.
                try
                {
                    Debug.Log("GAME - InitializeNetwork: start host...");
                    TerraScape.Networking.NetworkManager._networkManager.StartHost();
                }
                catch (SocketException ex)
                {
                    KcpTransport kcpTransport = TerraScape.Networking.NetworkManager._networkManager.GetComponent<KcpTransport>();
                    TerraScape.Networking.NetworkManager._networkManager.StopHost();
                    kcpTransport.ServerStop();
                    Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7777 trying to switch to 7778\n", ex);

                    try
                    {
                        // Setting the transport port before StartHost makes the retry bind the new
                        // port.
                        kcpTransport.Port = 7778;
                        TerraScape.Networking.NetworkManager._networkManager.StartHost();
                    }
                    catch (SocketException ex2)
                    {
                        TerraScape.Networking.NetworkManager._networkManager.StopHost();
                        kcpTransport.ServerStop();
                        Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7778 trying to switch to 7779\n", ex2);

                        try
                        {
                            kcpTransport.Port = 7779;
                            TerraScape.Networking.NetworkManager._networkManager.StartHost();
                        }
                        catch (SocketException ex3)
                        {
                            TerraScape.Networking.NetworkManager._networkManager.StopHost();
                            kcpTransport.ServerStop();
                            Debug.LogWarningFormat("GAME - SOCKET EXCEPTION: cannot use port 7777, 7778 or 7779\n", ex3);
                            Debug.LogException(ex3);
                        }
                    }
                }
            }
        }

        public void InitializeLocalPlayer(NetworkPlayer localPlayer)
        {
            // Logs the passed player's name and id before any state is changed.
            Debug.LogFormat("GAME: InitializeLocalPlayer {0} ({1})", localPlayer.playerData.displayName, localPlayer.playerData.playerId);
            this.localPlayer = NetworkClient.localPlayer.GetComponent<NetworkPlayer>();
            // The field ends up holding the passed player, which every later method uses.
            this.localPlayer = localPlayer;

            // Map size and shape come from the loaded save and select the map configuration used
            // for goals and keep steps.
            MapSize mapSize = GameData.loadedData.GetCurrentMapSize();
            MapShape mapShape = GameData.loadedData.GetCurrentMapShape();
            currentMapInfo = Configurations._configs.mapInfos.GetMapBySizeAndShape(mapSize, mapShape);

            // Listeners run before StartLocalGame, so they see the player and map info but not yet
            // the UI or map.
            onLocalPlayerInitialized?.Invoke();

            StartLocalGame();
        }

        #region Start Game
        public void StartLocalGame()
        {
            // From here on the serialized gameData field mirrors the loaded save.
            gameData = GameData.loadedData;
            Debug.Log("GAME: StartLocalGame");

            // The rest of the setup is deferred to a coroutine so it runs after the current frame
            // finishes.
            StartCoroutine(LateStartLocalGame());
        }

        IEnumerator LateStartLocalGame()
        {
            // Waiting for the end of the frame lets other objects finish their setup before the UI
            // reads the player state.
            yield return new WaitForEndOfFrame();
            // UI comes before the map, so the menu exists when map completion restores buildings
            // and updates keep buttons.
            InitializeUiElements();
            InitializeMap();
            onLateStartLocalGame?.Invoke();
        }

        void InitializeUiElements()
        {
            Debug.Log("GAME: InitializeUiElements");

            // Free and Multiplayer share the deck, keep, notification and deck progress setup;
            // Challenge uses the challenge's fixed building and extra lists instead.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                // Deck choices may be drawn here from the saved points before the points panel is
                // built.
                CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());

                gameMenu.Initialize();
                // OnDeckSelectionsChange is handed to the points panel so deck choices follow
                // point changes shown there.
                gameMenu.InitializePointsPanel(localPlayer.GetCurrentPoints(), localPlayer.GetCurrentLevel(), OnDeckSelectionsChange);
                gameMenu.SetCurrentSelectableBuildings(localPlayer.GetCurrentSelectableBuildings());
                gameMenu.SetCurrentSelectableExtraCards(localPlayer.GetCurrentSelectableExtraCards());
                gameMenu.SetDeckAndKeepButtonEnabled(true);
                gameMenu.SetLeftDeckSelections(localPlayer.GetNumberOfLeftDeckSelections());

                // Keep upgrade actions
                gameMenu.InitNotificationPanel();
                gameMenu.SetUpgradeKeepNotificationPanelLevel(localPlayer.GetCurrentLevel());
                gameMenu.AddNotificationsEntries(localPlayer.GetNotificationEntryData());
                gameMenu.InitializeMapRatingPanel();

                // Restores one deck progress entry per saved deck level.
                foreach (DeckLevel deckLevel in localPlayer.GetDeckLevels())
                {
                    gameMenu.AddDeckProgress(deckLevel);
                }

                // Shown only in Multiplayer; the Free branch below hides it again.
                gameMenu.ShowMultiplayerPanel(GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer);

                if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free)
                {
                    // Free mode aims for the map's three-star score, Multiplayer for the map's
                    // multiplayer goal.
                    gameMenu.SetTargetMapPoints(currentMapInfo.threeStarMapPoints);
                    gameMenu.ShowMultiplayerPanel(false);
                }
                else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
                {
                    gameMenu.SetTargetMapPoints(currentMapInfo.multiplayerMapGoal);
                    // Covers the board whenever it is not the local player's turn.
                    gameMenu.ShowOthersPlayersTurnOverlay(!localPlayer.hasTurn);
                    // Pending hints are cleared and tutorial hints switched off for multiplayer
                    // games.
                    GlobalHintManager.Clear();
                    GlobalHintManager.SetHintTypeState(HintType.Tutorial, false);
                }
            }
            else if (GameData.loadedData.GetCurrentGameMode() == GameMode.Challenge)
            {
                // Challenge setup reads the save's challenge data and looks up its definition by
                // id.
                ChallengeData challengeData = GameData.loadedData.challengeData;
                Challenge currentChallenge = GameManager.GetChallengeById(challengeData.challengeId);

                gameMenu.SetChallengeInfo(currentChallenge);

                // Starts from the challenge's full allotment and removes one per already-built
                // building; with 3 houses allotted and 2 built, 1 stays selectable.
                List<DeckBuilding> selectableBuildings = new List<DeckBuilding>(challengeData.buildings);
                foreach (BuiltBuilding builtBuilding in localPlayer.GetBuiltBuildings())
                {
                    selectableBuildings.AddOrRemoveBuilding(builtBuilding.buildingType, -1);
                }
                // Extras are reduced the same way, one per built extra of that type.
                List<CardStack> selectableExtraCards = new List<CardStack>(challengeData.extras);
                foreach (BuiltExtra builtExtra in localPlayer.GetBuiltExtras())
                {
                    selectableExtraCards.AddOrRemoveExtra(builtExtra.extraType, -1);
                }

                // The player's selectable lists are overwritten so a reloaded challenge cannot
                // reuse cards already placed.
                localPlayer.SetCurrentSelectableBuildings(selectableBuildings);
                localPlayer.SetCurrentSelectableExtraCards(selectableExtraCards);

                // No deck selection callback is passed, since challenges do not offer deck
                // choices.
                gameMenu.InitializePointsPanel(localPlayer.GetCurrentPoints(), localPlayer.GetCurrentLevel());
                gameMenu.SetTargetMapPoints(challengeData.GetChallengeRankingValue(MapRanking.ranking3Star));
                gameMenu.SetCurrentSelectableBuildings(localPlayer.GetCurrentSelectableBuildings());
                gameMenu.SetCurrentSelectableExtraCards(localPlayer.GetCurrentSelectableExtraCards());
                // Deck and keep controls stay disabled in challenges.
                gameMenu.SetDeckAndKeepButtonEnabled(false);

                // Keep upgrade actions
                gameMenu.InitNotificationPanel();
                gameMenu.AddNotificationsEntries(localPlayer.GetNotificationEntryData());
                gameMenu.InitializeMapRatingPanel();
            }
        }

        public void InitializeMap()
        {
            // Shows the map generation step on the loading screen.
            LoadingScreen.UpdateProgress(LoadingScreen.ProgressDescriptionType.GenerateMap);
            // Before the map is made: the river and waterfall sounds are set up when it completes.
            AmbientAudioSystem.Instance.Initialize();
            // Subscribing before InitializeMap makes sure the completion callback is caught even
            // if creation finishes during that call.
            hexGrid.onMapCreationCompleted += OnMapCreationCompleted;
            hexGrid.InitializeMap();
        }

        void OnMapCreationCompleted()
        {
            // Only the buildable counts are kept in fields; the other counts are read into locals
            // and dropped.
            int freeCells = 0, waterFreeCells = 0, landFreeCells = 0, blockedCells = 0, featuredCells = 0, currentlyFeaturedCells = 0;
            hexGrid.GetCellCount(out buildableCells, out buildableLandCells, out buildableWaterCells, out freeCells, out waterFreeCells, out landFreeCells, out blockedCells, out featuredCells, out currentlyFeaturedCells);

            // The seed text is refreshed once the map exists.
            gameMenu.EscMenuPanel.UpdateSeedText();

            // Restoring buildings needs the finished grid, since placement looks cells up by
            // coordinates.
            InitializeBuildings();
            onGameInitializationComplete?.Invoke();
            // The loading screen goes away only after buildings are placed, and the game is
            // unpaused after that.
            LoadingScreen.DestroyScreen();
            GameManager.SetPaused(false);

            gameMenu.StartOverlayFade();
        }

        void InitializeBuildings()
        {
            Debug.Log("GAME: InitializeBuildings");

            // Plain buildings first, then merged buildings, which remove the plain building
            // records on their cells, then extras.
            foreach (BuiltBuilding builtBuilding in GameData.loadedData.GetBuiltBuildings())
            {
                PlaceBuilding(builtBuilding);
            }

            foreach (BuiltMergedBuilding builtMergedBuilding in GameData.loadedData.GetBuiltMergedBuildings())
            {
                PlaceMergedBuilding(builtMergedBuilding);
            }

            foreach (BuiltExtra builtExtra in GameData.loadedData.GetBuiltExtras())
            {
                PlaceExtra(builtExtra);
            }

            // Refreshes keep level and upgrade button without notifications, so reloading a save
            // shows no upgrade popup.
            CheckUpgradeKeep(localPlayer.GetCurrentLevel(), false);
        }
        #endregion

        #region Game State
        public void StartLocalPlayerNextTurn()
        {
            Debug.LogFormat("GAME: StartLocalPlayerNextTurn - displayName = {0}, playerId = {1}", localPlayer.playerData.displayName, localPlayer.playerData.playerId);

            // The next turn starts while the game is running or already won in single or
            // multiplayer; any other game over state ends the turn at once.
            if (localPlayer.GetGameOverState() == GameOverState.running || localPlayer.GetGameOverState() == GameOverState.SPWon
                || localPlayer.GetGameOverState() == GameOverState.MPWon)
            {
                localPlayer.StartNextTurn();
                // The end-turn button only exists in multiplayer.
                if (GameData.loadedData.gameMode == GameMode.Multiplayer)
                {
                    UpdateEndCurrentTurnButton();
                }

                gameMenu.ShowOthersPlayersTurnOverlay(false);
            }
            else
            {
                localPlayer.EndCurrentTurn();
            }
        }

        public void EndLocalPlayerNextTurn()
        {
            // The log falls back to a plain message when no local player exists yet.
            if (localPlayer != null)
            {
                Debug.LogFormat("GAME: EndLocalPlayerNextTurn - displayName = {0}, playerId = {1}", localPlayer.GetPlayerDisplayName(), localPlayer.GetPlayerId());
            }
            else
            {
                Debug.LogFormat("GAME: EndLocalPlayerNextTurn");
            }

            // Only the selection fields are cleared; the preview object stays until
            // ShowOrHideCurrentPreview hides it once both are null.
            currentBuilding = null;
            currentExtraCard = null;

            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                // In multiplayer the end-turn button is hidden and the others' turn overlay shown.
                gameMenu.SetNextTurnButtonActive(false);
                gameMenu.ShowOthersPlayersTurnOverlay(true);
            }
        }

        void TryAutoEndCurrentTurn()
        {
            // Ends the turn only when all hold: multiplayer, the auto-end setting,
            // CouldEndCurrentTurn, it is the local turn, no buildings or extras left, and the game
            // is running or already won in multiplayer.
            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                if (GameSettings.gameSettings.autoEndTurnsInMultiplayer)
                {
                    if (CouldEndCurrentTurn())
                    {
                        if (localPlayer.hasTurn && localPlayer.GetCurrentSelectableBuildings().Count == 0 && localPlayer.GetCurrentSelectableExtraCards().Count == 0)
                        {
                            if (localPlayer.GetGameOverState() == GameOverState.running || localPlayer.GetGameOverState() == GameOverState.MPWon)
                            {
                                Debug.LogFormat("GAME - multiplayer auto end current turn");
                                localPlayer.EndCurrentTurn();
                            }
                        }
                    }
                }
            }
        }

        void UpdateEndCurrentTurnButton()
        {
            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                // The button is shown whenever ending is allowed but can only be pressed on the
                // local player's turn.
                bool showButton = CouldEndCurrentTurn();
                bool interactable = showButton && localPlayer.hasTurn;

                gameMenu.SetNextTurnButtonActive(showButton);
                gameMenu.SetNextTurnButtonInteractable(interactable);
            }
        }

        bool CouldEndCurrentTurn()
        {
            // Needs a keep (keep level above 0) and a level matching the turn: with turn 2 and the
            // turn held, level must be 2; while waiting with turn 2, level must be 3.
            return GameData.loadedData.gameMode == GameMode.Multiplayer &&
                (localPlayer.GetCurrentKeepLevel() > 0 &&
                ((localPlayer.hasTurn && localPlayer.GetCurrentLevel() == localPlayer.turn) ||
                    (!localPlayer.hasTurn && localPlayer.GetCurrentLevel() == (localPlayer.turn + 1))));
        }

        void CheckCurrentState()
        {
            // Game over is handled before auto-ending, so a finished game is resolved before the
            // turn passes on.
            CheckAndHandleGameOverState();
            TryAutoEndCurrentTurn();
        }

        public GameOverState GetGameOverState()
        {
            // Evaluates win or lose from the current points only, without acting on the result.
            return GameOver.CheckWinLoseCondition(localPlayer.GetCurrentPoints());
        }

        void CheckAndHandleGameOverState()
        {
            // Skipped while the deck button progress is still animating; AddMergedBuildingPoints
            // hands this method to a points label as its callback.
            if (localPlayer != null && !gameMenu.IsDeckButtonProgressUpdating())
            {
                GameOver.HandleGameOverState(GameOver.CheckWinLoseCondition(localPlayer.GetCurrentPoints()));
            }
        }

        public void SetLocalPlayerGameOverState(GameOverState gameOver)
        {
        }
        #endregion

        #region Building Preview

        void CreatePreview(GameObject prefab, RotationStep? rotationStep)
        {
            // A random rotation limited by the building's rotation step, so previews and built
            // objects start in varied directions.
            currentRotation = GameHelper.GetRandomRotation(rotationStep);
            float degree = currentRotation.GetDegreeFromRotation();
            Quaternion rotation = Quaternion.Euler(0, degree, 0);
            // Spawned at the origin under the buildings container; ShowPreview moves it onto the
            // hovered cell.
            currentPreview = Instantiate(prefab, Vector3.zero, rotation, buildingsContainer).GetComponent<BuildingPreview>();
            currentPreview.name = currentPreview.name + "_Preview";
            // Starts hidden and inactive, so the first ShowPreview finds it inactive and places it
            // directly instead of sliding it in.
            currentPreview.HideObjects(true);
            currentPreview.SetActive(false);
        }

        public bool CheckBuildable(Building building, HexCell hexCell)
        {
            // A keep with a positive keep range covers its cell and all six neighbours, so every
            // one of them must be buildable.
            if (building.buildingType == BuildingType.Keep && Configurations._configs.buildings.keepBuildingRange > 0)
            {
                bool buildable = CheckBuildableGround(building.groundType, hexCell);

                bool keepNeighborsDoNotHaveRealBuildings = true;
                if (buildable)
                {
                    // Check neighbors around
                    for (int i = 0; i < 6; i++)
                    {
                        // Index of the previous direction, wrapping around: for i = 0 it is (0 + 6
                        // - 1) % 6 = 5.
                        int previousIndex = ((i + 6) - 1) % 6;
                        HexCell currentNeighbor = hexCell.GetNeighbor((HexDirection)i);
                        // A missing neighbour, such as at the map edge, makes the keep
                        // unbuildable.
                        if (currentNeighbor == null || hexCell.GetNeighbor((HexDirection)previousIndex) == null)
                        {
                            buildable = false;
                            break;
                        }
                        buildable &= CheckBuildableGround(building.groundType, currentNeighbor);

                        // Both the edge from the centre to this neighbour and the edge between
                        // this neighbour and the previous one must be neither Wet nor Deep.
                        HexEdgeType currentTypeDegree = hexCell.GetEdgeType(currentNeighbor);
                        HexEdgeType lastDirectionNextCell = hexCell.GetNeighbor((HexDirection)previousIndex).GetEdgeType(currentNeighbor);
                        keepNeighborsDoNotHaveRealBuildings &= (currentTypeDegree != HexEdgeType.Wet && currentTypeDegree != HexEdgeType.Deep) &&
                                                                (lastDirectionNextCell != HexEdgeType.Wet && lastDirectionNextCell != HexEdgeType.Deep);
                    }
                }
                return buildable && keepNeighborsDoNotHaveRealBuildings;
            }
            else
            {
                // Any other building only needs its ground type to accept the cell.
                return building.buildingType != BuildingType.None && CheckBuildableGround(building.groundType, hexCell);
            }
        }

        public bool CheckBuildable(ExtraCard extra, HexCell hexCell)
        {
            // A card of type None is never buildable.
            if (extra.cardType == ExtraCardType.None)
            {
                return false;
            }
            else
            {
                return CheckBuildableGround(extra.groundType, hexCell);
            }
        }

        public bool CheckBuildableGround(GroundType groundType, HexCell hexCell)
        {
            // Null cells and ghost cells are never buildable.
            if (hexCell != null)
            {
                if (!hexCell.IsGhostCell)
                {
                    bool noBuilding = !hexCell.HasBuilding;
                    bool noBlockerType = hexCell.BlockerType == HexCellFeature.None;
                    bool specialIndexMatches = false;
                    // Keep, Normal, MergedBuilding and Extra return at once and test what already
                    // stands on the cell: Keep needs a building that is not a keep, Normal needs
                    // any building type other than None or Keep, the other two need a merged
                    // building or an extra.
                    switch (groundType)
                    {
                        case GroundType.Keep:
                            return !noBuilding && hexCell.BuildingType != BuildingType.Keep;
                        case GroundType.Normal:
                            return hexCell.BuildingType != BuildingType.None && hexCell.BuildingType != BuildingType.Keep;
                        case GroundType.MergedBuilding:
                            return hexCell.MergedBuildingType != MergedBuildingType.None;
                        case GroundType.Extra:
                            return hexCell.ExtraType != ExtraCardType.None;
                        // Water ground needs an underwater cell; Shell and Mine blockers are
                        // allowed there.
                        case GroundType.Water:
                            specialIndexMatches = hexCell.IsUnderwater;
                            noBlockerType |= hexCell.BlockerType == HexCellFeature.Shell;
                            noBlockerType |= hexCell.BlockerType == HexCellFeature.Mine;
                            break;
                        // Passes when the cell is above water or has a river.
                        case GroundType.EmptyRiver:
                            specialIndexMatches = !hexCell.IsUnderwater;
                            specialIndexMatches |= hexCell.HasRiver;
                            break;
                        case GroundType.Any:
                            return true;
                        // Remaining ground types fail only on a cell that is both underwater and
                        // has a river.
                        default:
                            specialIndexMatches = !hexCell.IsUnderwater;
                            specialIndexMatches |= !hexCell.HasRiver;
                            break;
                    }
                    // The cases that break out still require an empty cell and no blocker besides
                    // the water exceptions.
                    return noBuilding && noBlockerType && specialIndexMatches;
                }
            }
            return false;

        }

        public void ShowOrHideCurrentPreview(HexCell hexCell)
        {
            // Shows the preview only for a real cell while something is selected; anything else
            // hides it.
            if (hexCell != null && (currentBuilding != null || currentExtraCard != null))
            {
                ShowPreview(hexCell);
            }
            else
            {
                HidePreview();
            }
        }

        public void ShowPreview(HexCell hexCell)
        {
            if (currentPreview != null && hexCell != null)
            {
                if (currentBuilding != null || currentExtraCard != null)
                {
                    // The cell counts as buildable if whichever of building or extra is selected
                    // passes its check.
                    bool buildable = currentBuilding != null && CheckBuildable(currentBuilding, hexCell);
                    buildable |= currentExtraCard != null && CheckBuildable(currentExtraCard, hexCell);

                    previewIsHidden = false;
                    // With this setting on, an unbuildable cell hides the preview instead of
                    // tinting it.
                    bool hidePreviewIfNotBuildable = Configurations._configs.buildingPreviewSettings.hidePreviewIfNotBuildable;

                    if (Configurations._configs.buildingPreviewSettings.colorizePreview)
                    {
                        currentPreview.Colorize(buildable);
                    }

                    // Read before SetActive so the code below knows whether the preview was
                    // visible last frame.
                    bool previewActive = currentPreview.IsActive;

                    // Preview visibility and its collidables are switched together.
                    currentPreview.SetActive(!hidePreviewIfNotBuildable || buildable);
                    UpdatePreviewPlaceables(!hidePreviewIfNotBuildable || buildable);

                    Vector3 previewPosition = hexCell.Position;

                    // On underwater cells the height is WaterLevel * 2 - 0.1, the same expression
                    // PlaceObject uses for water-ground objects, so the preview matches the final
                    // position.
                    if (hexCell.IsUnderwater)
                    {
                        previewPosition.y = hexCell.WaterLevel * 2f - 0.1f;
                    }

                    float positionDistance = Vector3.Distance(currentPreview.position, previewPosition);

                    // A preview that was just activated jumps straight to the cell: the distance
                    // is forced to 0 so the snap branch places it this frame.
                    if (!previewActive)
                    {
                        previewSnapped = false;
                        positionDistance = 0;
                    }

                    // Moves a fraction of the remaining distance each frame; with a lerp factor of
                    // 10 at 60 fps it covers 10/60, about a sixth, of the gap per frame.
                    if (positionDistance > 0.01f)
                    {
                        currentPreview.position = Vector3.Lerp(currentPreview.transform.position, previewPosition, Configurations._configs.buildingPreviewSettings.previewPositioningLerpFactor * Time.deltaTime);
                        previewSnapped = false;
                    }
                    else if (!previewSnapped)
                    {
                        previewSnapped = true;
                        currentPreview.position = previewPosition;
                        UpdatePreviewOnSnap(hexCell, buildable);
                    }

                    // The expensive preview update runs only when the hovered cell changes;
                    // HidePreview resets the stored number to -1 to force a refresh.
                    if (hexCell.CellNumber != previousHexCellNumber)
                    {
                        previousHexCellNumber = hexCell.CellNumber;
                        UpdatePreview(hexCell, buildable);
                    }

                    // Shows the previewed points only on a buildable cell, otherwise 0.
                    gameMenu.SetPreviewPoints(buildable ? currentPreviewPoints : 0);
                    return;
                }
            }
            else
            {
                // Reached when the preview or the cell is missing: clears the label and highlight
                // on this cell and on the last range cells, but keeps the range list itself.
                previewIsHidden = true;
                hexCell.pointsLabel?.HidePooledObject();
                // clear range preview
                hexCell.Highlight(false, Configurations._configs.buildingPreviewSettings.colorPreviewNotBuildable, true);

                if (previewRangeCoordinates != null)
                {
                    foreach (HexCoordinates coordinates in previewRangeCoordinates)
                    {
                        HexCell loopCell = hexGrid.GetCell(coordinates);
                        if (loopCell != null)
                        {
                            loopCell.Highlight(false, new Color(1f, 1f, 1f, 0f), true);
                            loopCell.pointsLabel?.HidePooledObject();
                            loopCell.PreviewBiome = HexCellBiome.None;
                        }
                    }
                }
                
                // Resets the shown preview points to 0.
                currentPreviewPoints = 0;
                gameMenu.SetPreviewPoints(currentPreviewPoints);
            }
        }

        public void UpdatePreview(HexCell hexCell, bool buildable)
        {
            // The previous range list goes in and its replacement comes back through the out
            // parameter, so the preview can clear old highlights; the return value becomes the
            // points to award.
            if (currentPreview != null)
            {
                if (currentBuilding != null)
                {
                    currentPreviewPoints = currentPreview.UpdateBuildingPreview(hexCell, buildable, currentBuilding,
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
                else if (currentExtraCard != null)
                {
                    currentPreviewPoints = currentPreview.UpdateExtraPreview(hexCell, buildable, currentExtraCard,
                        previewRangeCoordinates, Configurations._configs.buildingPreviewSettings, hexGrid, out previewRangeCoordinates);
                }
            }
        }

        public void UpdatePreviewOnSnap(HexCell hexCell, bool buildable)
        {
            if (currentPreview.placeable != null)
            {
            }
        }

        public void HidePreview(bool nullcheck = false)
        {
            // With nullcheck set, callers skip all cleanup when no preview exists.
            if (nullcheck && currentPreview == null)
                return;
            // Cleanup runs once per shown state; previewIsHidden stays true until ShowPreview
            // clears it again.
            if (!previewIsHidden)
            {
                previewIsHidden = true;

                if (currentPreview != null)
                {
                    currentPreview.SetActive(false);
                    UpdatePreviewPlaceables(false);
                }

                // Removes highlight, label and biome preview from every range cell, then empties
                // the list.
                if (previewRangeCoordinates != null && previewRangeCoordinates.Count > 0)
                {
                    foreach (HexCoordinates coordinates in previewRangeCoordinates)
                    {
                        HexCell loopCell = hexGrid.GetCell(coordinates);
                        if (loopCell != null)
                        {
                            loopCell.Highlight(false, new Color(1f, 1f, 1f, 0f), true);
                            loopCell.pointsLabel?.HidePooledObject();
                            loopCell.PreviewBiome = HexCellBiome.None;
                        }
                    }
                    previewRangeCoordinates.Clear();
                }

                // Forces the next ShowPreview to recompute even on the same cell.
                previousHexCellNumber = -1;
                currentPreviewPoints = 0;
                gameMenu.SetPreviewPoints(currentPreviewPoints);
            }
        }

        /// <summary>
        ///  Calls DeselectPreview with current hex cell
        /// </summary>
        public void DeselectCurrentPreview()
        {
            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }

        public void DeselectPreview(HexCell hexCell)
        {
            // The menu card is deselected even when no preview exists.
            gameMenu.DeselectCurrentCardButton();

            if (currentPreview != null)
            {
                // Collidables are switched off before the preview object is destroyed.
                currentPreview.UpdateCollidables(false);
                Destroy(currentPreview.gameObject);
            }

            currentRotation = 0;

            // The cell's preview callback is told to restore it and its preview biome reset; for a
            // keep with range, the centre and its neighbours are given the keep's changed biome as
            // preview biome.
            if (hexCell != null)
            {
                if(currentBuilding != null)
                {
                    hexCell.onPreview?.Invoke(hexCell, true);
                    hexCell.PreviewBiome = HexCellBiome.None;

                    if (currentBuilding.buildingType == BuildingType.Keep)
                    {
                        if (Configurations._configs.buildings.keepBuildingRange > 0)
                        {
                            hexCell.PreviewBiome = currentBuilding.changedMapBiome;
                            foreach (HexCell neighbor in hexCell.neighbors)
                            {
                                if (neighbor != null)
                                {
                                    neighbor.onPreview?.Invoke(neighbor, true);
                                    neighbor.PreviewBiome = currentBuilding.changedMapBiome;
                                }
                            }
                        }
                    }
                }
            }

            // Cleanup runs while the selection fields are still set, and the fields are cleared
            // afterwards.
            HidePreview();
            gameMenu.TryHideInfo();
            currentPreviewPoints = 0;
            currentPreview = null;
            currentBuilding = null;
            currentExtraCard = null;
        }

        /// <summary>
        /// Passes the buildable flag through to the preview's collidables.
        /// </summary>
        void UpdatePreviewPlaceables(bool buildable)
        {
            currentPreview.UpdateCollidables(buildable);
        }

        public void RotatePreview(int direction)
        {
            // Reads currentBuilding's rotation step, so a building must be selected; the preview
            // turns by the difference between the new and old angle, e.g. from 60 to 120 it
            // rotates by 60.
            Rotation nextRotation = currentRotation.GetRotatedRotation(direction, currentBuilding.rotationStep);
            int currentRotDeg = currentRotation.GetDegreeFromRotation();
            int nextRotDeg = nextRotation.GetDegreeFromRotation() - currentRotDeg;
            currentRotation = nextRotation;

            currentPreview.Rotate(nextRotDeg);
        }
        #endregion

        #region DeckSelection
        private void OnDeckSelectionsChange(int points)
        {
            // Called by the points panel with its shown points; updates the remaining selections
            // and allows a new pick when the points reach the current minimum.
            int selectionLeft = localPlayer.GetNumberOfLeftDeckSelections(points);
            gameMenu.SetLeftDeckSelections(selectionLeft);

            bool allowNewDeckSelection = points >= localPlayer.GetCurrentMinimumPoints();
            AllowNewDeckSelection(allowNewDeckSelection, points);
        }

        void CheckAllowNewDeckSelection(int points)
        {
            // Deck selection exists only in Free and Multiplayer modes.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.GetCurrentGameMode() == GameMode.Multiplayer)
            {
                bool allowNewDeckSelection = points >= localPlayer.GetCurrentMinimumPoints();
                AllowNewDeckSelection(allowNewDeckSelection, points);
            }
        }

        void AllowNewDeckSelection(bool allow, int points)
        {
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                if (allow)
                {
                    DeckType startDeck = Configurations._configs.decks.startDeck;
                    // At level 0 with the start-deck setting and a configured start deck, that
                    // deck is taken automatically without granting extra cards or checking game
                    // over.
                    if (GameSettings.gameSettings.startWithLevel0Decks && localPlayer.GetCurrentLevel() == 0 && startDeck != DeckType.None)
                    {
                        Debug.LogFormat("GAME - Auto start with Deck {0}", startDeck);
                        OnDeckSelected(startDeck, false, false);
                    }
                    else
                    {
                        List<DeckType> selectableDeckTypes = localPlayer.GetCurrentSelectableDeckTypes();
                        List<BuildingType> newlyUnlockedBuildings = localPlayer.GetNewlyUnlockedBuildings();
                        List<DeckType> newlyUnlockedDecks = localPlayer.GetNewlyUnlockedDecks();

                        // When decks are already offered and no reroll is pending, nothing is
                        // drawn now; the reroll flag is only set if a newly unlocked deck, or the
                        // deck of a newly unlocked building, is missing from the offer.
                        if (!rollNewRandomDecks && selectableDeckTypes.Count > 0)
                        {
                            if (newlyUnlockedBuildings.Count > 0)
                            {
                                foreach (BuildingType buildingType in newlyUnlockedBuildings)
                                {
                                    rollNewRandomDecks |= !selectableDeckTypes.Contains(Configurations._configs.buildings.GetBuildingByType(buildingType).mainBuildingInDeck);
                                }
                            }

                            if (newlyUnlockedDecks.Count > 0)
                            {
                                foreach (DeckType deckType in newlyUnlockedDecks)
                                {
                                    rollNewRandomDecks |= !selectableDeckTypes.Contains(deckType);
                                }
                            }
                        }
                        else
                        {
                            // Number of decks to offer: taken from the current keep step's
                            // selectableDecks when enabled, with the configured default used when
                            // that is 0 or less; e.g. a step with 0 falls back to
                            // deckSelectionCount.
                            int deckSelectionCount = 1;

                            if (Configurations._configs.decks.determineDeckSelectionCountByKeepUpgrade)
                            {
                                deckSelectionCount = currentMapInfo.GetKeepUpgradeStepByLevel(localPlayer.GetCurrentKeepLevel()).selectableDecks;
                            }
                            if(deckSelectionCount <= 0)
                            {
                                deckSelectionCount = Configurations._configs.decks.deckSelectionCount;
                            }

                            List<DeckType> newSelectableDecks = localPlayer.GetRandomSelectableDecks(newlyUnlockedDecks, newlyUnlockedBuildings, deckSelectionCount);

                            // A successful draw clears the reroll flag; an empty draw leaves it
                            // set so the next call tries again.
                            rollNewRandomDecks = newSelectableDecks.Count <= 0;
                        }
                    }
                }
                else
                {
                    // Not enough points: the panel closes, no selections remain and a fresh draw
                    // is forced next time.
                    gameMenu.SetLeftDeckSelections(0);
                    gameMenu.HideNewDeckSelection();
                    rollNewRandomDecks = true;
                }
            }
        }

        public void ToggleDeckSelection()
        {
            // Closes an open panel; otherwise refreshes the choices from the current points and
            // opens it.
            if(deckSelectionTriggered)
            {
                gameMenu.HideNewDeckSelection();
            }
            else
            {
                CheckAllowNewDeckSelection(localPlayer.GetCurrentPoints());
                List<DeckType> newlyUnlockedDecks = localPlayer.GetNewlyUnlockedDecks();
                List<DeckType> newlyUnlockedBuildingDecks = localPlayer.GetNewlyUnlockedBuildingDecks();

                List<DeckType> selectableDeckTypes = localPlayer.GetCurrentSelectableDeckTypes();
                // Passes both the player's newly unlocked lists and the session's pending lists so
                // new entries can be marked.
                gameMenu.ShowDeckSelection(selectableDeckTypes, newlyUnlockedDecks, newlyUnlockedBuildingDecks, currentNewlyUnlockedDecks, currentNewlyUnlockedBuildingDecks);
                // Decks just shown are dropped from the pending lists, so each is marked as new
                // once.
                currentNewlyUnlockedDecks = currentNewlyUnlockedDecks.Except(selectableDeckTypes).ToList();
                currentNewlyUnlockedBuildingDecks = currentNewlyUnlockedBuildingDecks.Except(selectableDeckTypes).ToList();
            }
            // Flipped after either branch, so the flag follows the panel's open state.
            deckSelectionTriggered = !deckSelectionTriggered;
            isNewDeckSelection = false;
        }

        public void OnDeckSelected(DeckType type, bool acquireExtraCards = true, bool checkGameOver = true)
        {
            // Picking a deck closes the panel and clears any selected building.
            deckSelectionTriggered = false;
            gameMenu.HideNewDeckSelection();

            currentBuilding = null;
            localPlayer.ResetCurrentSelectableDecks();
            isNewDeckSelection = true;

            // Adding the deck before raising the level lets the level-up checks see the new deck;
            // AddToCurrentLevel also runs the keep and unlock checks.
            AddDeck(type);
            AddToCurrentLevel();
            localPlayer.AddGameStats(type);

            // If the points still cover another deck, new decks are drawn and offered right away;
            // otherwise selections drop to 0 and game over is checked.
            if (localPlayer.HasReachedMinDeckPoints())
            {
                rollNewRandomDecks = true;
                AllowNewDeckSelection(true, localPlayer.GetCurrentPoints());
                gameMenu.SetLeftDeckSelections(localPlayer.GetNumberOfLeftDeckSelections());
            }
            else
            {
                gameMenu.SetLeftDeckSelections(0);

                if (checkGameOver)
                {
                    CheckAndHandleGameOverState();
                }
            }

            if (acquireExtraCards)
            {
                // Extra cards are rolled after the level increase, so the new level decides the
                // chances.
                List<CardStack> extraCards = Configurations._configs.extraCards.TryGetAllCardStacksByChanceAndLevel(localPlayer.GetCurrentLevel());
                AddExtraCards(extraCards);
            }

            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                UpdateEndCurrentTurnButton();
            }
        }

        void CheckNewlyUnlockedDecks()
        {
            List<DeckType> sumNewlyUnlockedDecks = new List<DeckType>();
            // Decks unlocked by reaching the current level are stored on the player and gathered
            // for notification.
            List<DeckType> newlyUnlockedDecks = Configurations._configs.decks.GetNewlyUnlockedDeckTypesByLevel(currentMapInfo, localPlayer.GetCurrentLevel(), true);
            localPlayer.AddNewlyUnlockedDecks(newlyUnlockedDecks);
            sumNewlyUnlockedDecks.AddRange(newlyUnlockedDecks);

            // A keep level above the last recorded one adds the decks unlocked by that keep level;
            // they are appended to the notification list too.
            if (localPlayer.GetCurrentKeepLevel() > localPlayer.GetPreviousKeepLevel())
            {
                List<DeckType> newlyUnlockedDecksFromKeepUpgrade = Configurations._configs.decks.GetNewlyUnlockedDeckTypesByKeepLevel(currentMapInfo, localPlayer.GetCurrentKeepLevel(), true);
                newlyUnlockedDecks.AddRange(newlyUnlockedDecksFromKeepUpgrade);

                localPlayer.AddNewlyUnlockedDecks(newlyUnlockedDecksFromKeepUpgrade);
                sumNewlyUnlockedDecks.AddRange(newlyUnlockedDecksFromKeepUpgrade);
            }

            TriggerDeckUnlockNotifications(newlyUnlockedDecks);

            // Each deck type enters the pending list only once, and onDeckUnlocked fires only for
            // types not already pending.
            foreach (DeckType type in sumNewlyUnlockedDecks)
            {
                if (!currentNewlyUnlockedDecks.Contains(type))
                {
                    currentNewlyUnlockedDecks.Add(type);
                    onDeckUnlocked?.Invoke(type);
                }
            }

            // Any unlock forces a fresh deck draw next time.
            if (newlyUnlockedDecks.Count > 0)
            {
                rollNewRandomDecks = true;
            }
        }

        void TriggerDeckUnlockNotifications(List<DeckType> newlyUnlockedDecks)
        {
            // Unlock notifications appear only in Free and Multiplayer while the game is still
            // running.
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running)
                {
                    if (newlyUnlockedDecks.Count > 0)
                    {
                        foreach (DeckType deckType in newlyUnlockedDecks)
                        {
                            Debug.LogFormat("NEW DECK UNLOCKED: {0}", deckType);
                        }

                        gameMenu.TriggerDeckUnlockNotifications(newlyUnlockedDecks);
                    }
                }
            }
        }

        public void CheckNewlyUnlockedBuildings(Building building, int deckIncreasePoints)
        {
            // Raises the level of the building's deck by the given points; the level before is
            // derived by subtraction, e.g. new level 10 with 3 points gives 7, so buildings
            // unlocked between 7 and 10 are returned.
            DeckLevel deckLevel = localPlayer.IncreaseDeckLevel(building, deckIncreasePoints);

            int newLevel = deckLevel.level;
            int oldLevel = newLevel - deckIncreasePoints;

            gameMenu.UpdateDeckProgress(deckLevel, true);

            List<BuildingType> newlyUnlockedBuildings = Configurations._configs.decks.GetNewlyUnlockedBuildings(building.mainBuildingInDeck, oldLevel, newLevel);
            localPlayer.AddNewlyUnlockedBuildings(newlyUnlockedBuildings);

            TriggerBuildingUnlockNotifications(newlyUnlockedBuildings);

            // Each unlocked building adds its deck to the pending list, once per building, and
            // raises onBuildingUnlocked.
            foreach (BuildingType type in newlyUnlockedBuildings)
            {
                DeckType deckType = Configurations._configs.buildings.GetBuildingByType(type).mainBuildingInDeck;
                currentNewlyUnlockedBuildingDecks.Add(deckType);
                onBuildingUnlocked?.Invoke(type);
            }

            // Any newly unlocked building forces a fresh deck draw next time.
            if (newlyUnlockedBuildings.Count > 0)
            {
                rollNewRandomDecks = true;
            }
        }

        void TriggerBuildingUnlockNotifications(List<BuildingType> newlyUnlockedBuildings)
        {
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running)
                {
                    if (newlyUnlockedBuildings.Count > 0)
                    {
                        // The notification takes its deck and deck level from the first unlocked
                        // building only.
                        DeckType deckType = Configurations._configs.buildings.GetBuildingByType(newlyUnlockedBuildings[0]).mainBuildingInDeck;
                        int deckLevel = localPlayer.GetCurrentDeckLevel(deckType);

                        foreach (BuildingType type in newlyUnlockedBuildings)
                        {
                            Debug.LogFormat("NEW BUILDING UNLOCKED: {0}", type);
                        }

                        gameMenu.TriggerBuildingUnlockNotification(deckType, deckLevel, newlyUnlockedBuildings);
                    }
                }
            }
        }

        public void TriggerKeepUpgradeNotification(KeepUpgradeStep keepUpgradeStep)
        {
            if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                if (localPlayer.GetGameOverState() == GameOverState.running)
                {
                    // Notifies only when the step's keep level differs from the current one and
                    // the menu has not yet shown a notification at or above the step's level, so
                    // it is not repeated.
                    bool sameAsCurrent = localPlayer.GetCurrentKeepLevel() == keepUpgradeStep.keepLevel;
                    if (!sameAsCurrent && gameMenu.GetUpgradeKeepNotificationLevel() < keepUpgradeStep.level)
                    {
                        Debug.LogFormat("KEEP CAN BE UPGRADED TO LEVEL: {0}", keepUpgradeStep.keepLevel);
                        gameMenu.TriggerKeepUpgradeNotification(keepUpgradeStep);
                    }
                }
            }
        }
        #endregion

        #region AddRessources
        public void AddDeck(DeckType type)
        {
            // Unknown deck types are ignored.
            if (Configurations._configs.decks.GetDeckByType(type) != null)
            {
                List<BuildingType> newlyUnlockedBuildings = new List<BuildingType>();
                bool isNewlyUnlockedDeck = false;
                // The player draws buildings from the deck and reports whether the deck is newly
                // unlocked and which buildings became available; the menu shows them with the
                // previous and next point thresholds.
                List<DeckBuilding> droppedDeckbuildings = localPlayer.GetRandomDeckBuildings(type, out isNewlyUnlockedDeck, out newlyUnlockedBuildings);
                gameMenu.AddDeck(type, localPlayer.GetPreviousDeckThreshhold(),
                    localPlayer.GetCurrentMinimumPoints(), droppedDeckbuildings, isNewlyUnlockedDeck, newlyUnlockedBuildings);
            }
        }

        public void AddBuilding(string name, int count = 1)
        {
            // Looks the building up by its configured name; count defaults to 1.
            DeckBuilding deckBuilding = new DeckBuilding(Configurations._configs.buildings.GetBuildingByName(name).buildingType, count);
            AddDeckBuildings(new List<DeckBuilding> { deckBuilding });
        }

        public void AddDeckBuildings(List<DeckBuilding> deckBuilding)
        {
            // An empty list does nothing; otherwise the player's stock is updated before the menu.
            if (deckBuilding.Count > 0)
            {
                Debug.LogFormat("GAME: AddDeckBuildings -> {0}", string.Join(",", deckBuilding.Select(x => x.buildingType).ToArray()));

                localPlayer.AddBuildings(deckBuilding);
                gameMenu.AddBuildings(deckBuilding);
            }
        }

        public void AddExtra(ExtraCardType type, int count = 1)
        {
            // Player and menu each receive their own one-element list.
            CardStack card = new CardStack(type, count);

            localPlayer.AddExtraCards(new List<CardStack> { card });
            gameMenu.AddExtraCards(new List<CardStack> { card });
        }

        void AddExtraCards(List<CardStack> extraCards)
        {
            // An empty list does nothing, which happens when no card passed its chance roll.
            if (extraCards.Count > 0)
            {
                Debug.LogFormat("GAME: AddExtraCards -> {0}", string.Join(",", extraCards.Select(x => x.cardType).ToArray()));

                localPlayer.AddExtraCards(extraCards);
                gameMenu.AddExtraCards(extraCards);
            }
        }
        #endregion

        #region Building Selection
        public void OnBuildingSelected(BuildingType type)
        {
            // Clicking the selected building again only deselects it; a different type swaps the
            // selection.
            if (currentPreview != null)
            {
                if (currentBuilding == null || currentBuilding.buildingType != type)
                {
                    DeselectPreview(currentPreview.hexCell);
                    SelectBuilding(type);
                }
                else
                {
                    DeselectPreview(currentPreview.hexCell);
                }
            }
            else
            {
                SelectBuilding(type);
            }
        }

        void SelectBuilding(BuildingType type)
        {
            // Clears any extra card, then selects the first stack of this type that still has
            // cards, with its own Building copied from the configuration.
            currentExtraCard = null;
            foreach (DeckBuilding deckBuilding in localPlayer.GetCurrentSelectableBuildings())
            {
                if (deckBuilding.buildingType == type && deckBuilding.count > 0)
                {
                    currentBuilding = new Building(Configurations._configs.buildings.GetBuildingByType(type));
                    CreatePreview(currentBuilding.prefab, currentBuilding.rotationStep);
                    gameMenu.SelectBuildingCardButtonByType(type);
                    return;
                }
            }

            // With no stock left the current preview is removed; this also happens when the build
            // callback tries to keep an exhausted building selected.
            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }
        #endregion

        #region Card Selection
        public void OnExtraCardSelected(ExtraCardType type)
        {
            if (currentPreview != null)
            {
                // Clicking the selected card again only deselects it; a different type swaps the
                // selection.
                if (currentExtraCard == null || currentExtraCard.cardType != type)
                {
                    DeselectPreview(currentPreview.hexCell);
                    SelectExtraCard(type);
                }
                else
                {
                    DeselectPreview(currentPreview.hexCell);
                }
            }
            else
            {
                SelectExtraCard(type);
            }
        }

        void SelectExtraCard(ExtraCardType type)
        {
            // Clears any building, then selects the first stack of this card type that still has
            // cards.
            currentBuilding = null;
            foreach (CardStack cardStack in localPlayer.GetCurrentSelectableExtraCards())
            {
                if (cardStack.cardType == type && cardStack.count > 0)
                {
                    currentExtraCard = new ExtraCard(Configurations._configs.extraCards.GetCardByType(type));
                    // Extras use their own preview prefab rather than the prefab that is built.
                    CreatePreview(currentExtraCard.previewPrefab, currentExtraCard.rotationStep);
                    gameMenu.SelectExtraCardButtonByType(type);
                    return;
                }
            }

            // With no cards left the current preview is removed.
            if (currentPreview != null)
            {
                DeselectPreview(currentPreview.hexCell);
            }
        }
        #endregion

        #region Building Selection & Cell Selection  
        public void TryBuild(HexCell hexCell)
        {
            // Building is only possible on the local player's turn; an unbuildable cell is ignored
            // without feedback.
            if (hexCell != null && localPlayer.hasTurn)
            {
                if (currentBuilding != null)
                {
                    if (CheckBuildable(currentBuilding, hexCell))
                    {
                        Build(hexCell, currentBuilding);
                    }
                }
                else if (currentExtraCard != null)
                {
                    if (CheckBuildable(currentExtraCard, hexCell))
                    {
                        BuildExtra(hexCell, currentExtraCard);
                    }
                }
            }
        }

        public void Build(HexCell hexCell, Building building)
        {
            // Requires an empty cell, a real building type and an active preview, because the
            // built rotation and points come from the preview state.
            if (!hexCell.HasBuilding && building.buildingType != BuildingType.None && currentPreview != null)
            {
                // Points labels are prepared from the preview's range cells before DeselectPreview
                // empties that list.
                PreparePointsLabels(hexCell, building.range);

                if (building.buildingType == BuildingType.Keep)
                {
                    gameMenu.SetKeepFocusButton(true);
                }

                Quaternion rotation = Quaternion.Euler(0, currentRotation.GetDegreeFromRotation(), 0);

                // The record stores owner, type, prefab index, rotation, coordinates and the
                // previewed points.
                BuiltBuilding builtBuilding = new BuiltBuilding(localPlayer.GetPlayerId(), null,
                    building.buildingType, building.prefabIndex, currentRotation, hexCell.Coordinates, currentPreviewPoints);

                PlacedBuilding placedObject = PlaceBuilding(builtBuilding);

                int deckIncreasePoints;
                // Deck progress comes either from the earned points or from the points mapped to
                // the building's value, depending on the setting.
                if (GameSettings.gameSettings.useBuildingPointsInsteadOfValueForDeckLeveling)
                {
                    deckIncreasePoints = currentPreviewPoints;
                }
                else
                {
                    deckIncreasePoints = Configurations._configs.buildings.GetPointsByBuildingValue(building.buildingValue);
                }

                if (GameData.loadedData.gameMode == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
                {
                    if (building.buildingType == BuildingType.Keep)
                    {
                        // The first keep sets the keep level to 1 only when it is below 1.
                        int keepLevel = 1;
                        if (localPlayer.GetCurrentKeepLevel() < keepLevel)
                        {
                            localPlayer.SetCurrentKeepLevel(keepLevel);
                            gameMenu.SetKeepLevelButton(keepLevel);
                            gameMenu.UpdateKeepProgress(localPlayer.GetCurrentLevel(), keepLevel, keepLevel + 1);
                        }
                        // After the level button, whose count hides the focus while the keep is not yet recorded.
                        gameMenu.SetKeepFocusButton(true);

                        // Placing a keep can unlock decks through its keep level.
                        CheckNewlyUnlockedDecks();
                    }

                    CheckNewlyUnlockedBuildings(building, deckIncreasePoints);
                }

                // Order matters: stock is reduced and the building recorded before the merge
                // check, which looks the building up among the player's records; points are added
                // before DeselectPreview zeroes the preview points.
                gameMenu.ReduceBuildingCount(building.buildingType);
                localPlayer.AddBuiltBuilding(builtBuilding);
                AddPoints(currentPreviewPoints);
                CheckMergedBuilding(hexCell, building.buildingType);
                DeselectPreview(hexCell);

                // The animation starts after the preview is gone, using the labels prepared above.
                StartPointsAnimation(hexCell, building.range);

                placedObject.OnBuilt(hexCell);

                // Reselects the same building when the keep-selected setting is on, the game state
                // allows it and it is still the local turn.
                HandleBuildEnd(() => SelectBuilding(building.buildingType));
            }
        }

        public PlacedBuilding PlaceBuilding(BuiltBuilding builtBuilding)
        {
            // Restores a saved record: looks up the building configuration, takes the saved prefab
            // variant and places it at the saved coordinates and rotation.
            Building building = Configurations._configs.buildings.GetBuildingByType(builtBuilding.buildingType);
            building.prefabIndex = builtBuilding.prefabIndex;
            HexCell hexCell = hexGrid.GetCell(builtBuilding.coordinates);
            hexCell.builtObjectId = builtBuilding.buildingId;
            PlacedBuilding placedObject = PlaceBuilding(hexCell, building, builtBuilding.rotation);
            hexCell.builtObjectId = builtBuilding.buildingId;
            hexCell.placedBuilding = placedObject;

            // A keep with range also claims its neighbours: they share the building id and placed
            // object, and their transitions are repainted when the chosen prefab uses terrace
            // transition assets.
            if (building.buildingType == BuildingType.Keep)
            {
                if (Configurations._configs.buildings.keepBuildingRange > 0)
                {
                    foreach (HexCell neighbor in hexCell.neighbors)
                    {
                        neighbor.builtObjectId = builtBuilding.buildingId;
                        neighbor.placedBuilding = placedObject;
                        if (building.WeightedPrefabs[builtBuilding.prefabIndex].useTerraceTransitionAssets)
                        {
                            HexMapEditor.RepaintTransitionsStatic(neighbor);
                        }
                    }
                }
            }

            // Every placed building gets OnPlaced, whether restored from a save or built now.
            if (placedObject != null)
            {
                placedObject.OnPlaced();
            }

            return placedObject;
        }

        PlacedBuilding PlaceBuilding(HexCell hexCell, Building building, Rotation buildingRotation)
        {
            // A building replaces any extra on its cell; both the player's record and the spawned
            // object are removed.
            BuiltExtra? extraCardToRemove = localPlayer.GetBuiltExtras().FirstOrDefault(x => x.coordinates.Equals(hexCell.Coordinates));

            if (extraCardToRemove != null && extraCardToRemove.Value.extraType != ExtraCardType.None)
            {
                localPlayer.RemoveBuiltExtra(extraCardToRemove.Value);
                RemoveBuiltExtra(hexCell);
            }

            hexCell.SetBuilding(building.buildingType);

            // A keep with range flattens its area to the average elevation of the centre and
            // existing neighbours; e.g. 2, 3, 3, 2, 2, 3, 3 sum to 18, and 18 / 7 is about 2.57,
            // which rounds to 3.
            if (building.buildingType == BuildingType.Keep && Configurations._configs.buildings.keepBuildingRange > 0)
            {
                float averageElev = hexCell.Elevation;
                int cellsCount = 1;

                foreach (HexCell neighbor in hexCell.neighbors)
                {
                    if (neighbor != null)
                    {
                        averageElev += neighbor.Elevation;
                        cellsCount++;
                    }
                }

                float average = averageElev / cellsCount;
                int newElev;

                // An exact .5 average is rounded up explicitly, because Mathf.Round returns the
                // even integer: 2.5 gives 3 here rather than 2.
                if (average - ((int)average) == 0.5f)
                {
                    newElev = (int)(Mathf.Ceil(average));
                }
                else
                {
                    newElev = (int)(Mathf.Round(average));
                }

                hexCell.Elevation = newElev;

                // Each neighbour loses any extra, becomes part of the keep, takes the new
                // elevation, has its feature counted in stats and removed, and takes the keep's
                // biome if one is set.
                foreach (HexCell neighbor in hexCell.neighbors)
                {
                    BuiltExtra? neighborExtraCardToRemove = localPlayer.GetBuiltExtras().FirstOrDefault(x => x.coordinates.Equals(neighbor.Coordinates));

                    if (neighborExtraCardToRemove != null && neighborExtraCardToRemove.Value.extraType != ExtraCardType.None)
                    {
                        localPlayer.RemoveBuiltExtra(neighborExtraCardToRemove.Value);
                        RemoveBuiltExtra(neighbor);
                    }

                    neighbor.SetBuilding(building.buildingType);
                    HexMapEditor.SetElevationStatic(neighbor, newElev);

                    if (neighbor.CurrentFeatureType != HexCellFeature.None)
                    {
                        localPlayer.AddGameStats(neighbor.CurrentFeatureType);
                    }

                    neighbor.SetFeature(HexCellFeature.None);

                    if (neighbor.featureObject != null)
                    {
                        Destroy(neighbor.featureObject);
                        neighbor.featureObject = null;
                    }

                    if (building.changedMapBiome != HexCellBiome.None)
                    {
                        neighbor.CurrentBiome = building.changedMapBiome;
                    }
                }
            }

            // The keep or building object itself is spawned on the centre cell.
            return PlaceObject(hexCell, building.prefab, building.groundType, building.changedMapBiome, buildingRotation);
        }

        public void RemoveBuiltBuilding(BuiltBuilding builtBuilding)
        {
            if (builtBuilding.buildingType != BuildingType.None)
            {
                HexCell cell = hexGrid.GetCell(builtBuilding.coordinates);

                // Only acts when the cell still holds a building of the recorded type, so an
                // outdated record changes nothing.
                if (cell != null && cell.BuildingType == builtBuilding.buildingType)
                {
                    cell.builtObjectId = "";
                    DestroyObject(cell);
                    cell.SetBuilding(BuildingType.None);
                    cell.CurrentBiome = cell.OriginalBiome;
                    // Transitions are repainted because the biome went back to the original.
                    hexGrid.RepaintAllTransitions(cell, true);
                }
            }
        }

        public void RemoveBuiltBuilding(HexCell cell)
        {
            // Removes whatever building stands on the cell, without needing a record.
            if (cell != null && cell.HasBuilding)
            {
                DestroyObject(cell);
                cell.SetBuilding(BuildingType.None);
                cell.builtObjectId = "";
                cell.CurrentBiome = cell.OriginalBiome;
                hexGrid.RepaintAllTransitions(cell, true);
            }
        }

        public void PlaceMergedBuilding(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap)
        {
            // The record keeps the formation's rotation and centre, which are enough to rebuild it
            // on load; OnBuilt runs on the centre cell before the record is added.
            BuiltMergedBuilding mergedBuild = new BuiltMergedBuilding(localPlayer.GetPlayerId(), null, mergedBuilding.mergedBuildingType,
                formationOnMap.rotationDirection, formationOnMap.centerCell.Coordinates);

            PlaceMergedBuilding(mergedBuild).OnBuilt(formationOnMap.centerCell);
            localPlayer.AddBuiltMergedBuilding(mergedBuild);
        }

        public PlacedBuilding PlaceMergedBuilding(BuiltMergedBuilding builtMergedBuilding)
        {
            MergedBuilding mergedBuilding = Configurations._configs.mergedBuildings.GetMergedBuildingByType(builtMergedBuilding.buildingType);
            HexCell hexCell = hexGrid.GetCell(builtMergedBuilding.centerCoordinates);

            HexDirection directionRotation = builtMergedBuilding.directionRotation;
            // The formation is rotated by the recorded direction so outerBuildings can be indexed
            // by HexDirection.
            MergedBuildingFormation formationRotated = mergedBuilding.formation.Rotate(directionRotation);

            List<HexCell> cells = new List<HexCell> { hexCell };

            // Average Elevation
            float averageElev = hexCell.Elevation;
            // The merged area is the centre plus every existing neighbour in a direction where the
            // rotated formation has a building.
            foreach (HexDirection direction in Enum.GetValues(typeof(HexDirection)))
            {
                if (formationRotated.outerBuildings[(int)direction] != BuildingType.None)
                {
                    HexCell neighbor = hexCell.GetNeighbor(direction);
                    if (neighbor != null)
                    {
                        averageElev += neighbor.Elevation;
                        cells.Add(neighbor);
                    }
                }
            }
            // Same averaging and .5 rounding as for a keep, over the cells in the area.
            float average = averageElev / cells.Count;
            int newElev;

            if (average - ((int)average) == 0.5f)
            {
                newElev = (int)Mathf.Ceil(average);
            }
            else
            {
                newElev = (int)Mathf.Round(average);
            }

            foreach (HexCell cell in cells)
            {
                cell.SetMergedBuilding(mergedBuilding.mergedBuildingType);
                cell.builtObjectId = builtMergedBuilding.mergedBuildingId;

                // The plain building record on each cell is removed along with its object, so the
                // merged building replaces the buildings it was made from.
                BuiltBuilding builtBuilding = localPlayer.GetBuiltBuildings().FirstOrDefault(x => x.coordinates.Equals(cell.Coordinates));

                if (builtBuilding.buildingType != BuildingType.None)
                {
                    RemoveBuiltBuilding(builtBuilding);
                    localPlayer.RemoveBuiltBuilding(builtBuilding);
                }

                cell.SetCurrentFeature(HexCellFeature.None);

                if (cell.featureObject != null)
                {
                    Destroy(cell.featureObject);
                    cell.featureObject = null;
                }

                HexMapEditor.SetElevationStatic(cell, newElev);

                if (mergedBuilding.changedMapBiome != HexCellBiome.None)
                {
                    cell.CurrentBiome = mergedBuilding.changedMapBiome;
                }
            }

            #region Get World Position
            Vector3 position = hexCell.Position;
            // Each direction step turns the object by 60 degrees, e.g. direction 2 gives 120.
            Quaternion rotation = Quaternion.Euler(0.0f, (int)directionRotation * 60, 0.0f);
            #endregion

            #region Place HexGrid Object
            GameObject placedHexGridObject = ObjectPool.Spawn(mergedBuilding.prefab, position, rotation, buildingsContainer);
            #endregion

            hexCell.builtObject = placedHexGridObject;

            PlacedBuilding placedBuilding = placedHexGridObject.GetComponent<PlacedBuilding>();

            // All cells of the area share the placed object and id, so any of them leads to the
            // merged building.
            foreach (HexCell cell in cells)
            {
                cell.placedBuilding = placedBuilding;
                cell.builtObject = placedHexGridObject;
                cell.builtObjectId = builtMergedBuilding.mergedBuildingId;
            }

            if (placedBuilding != null)
            {
                placedBuilding.OnPlaced();
            }

            // The preview is hidden because the merged object now occupies cells the preview may
            // cover.
            HidePreview();

            Placeable placeable = placedHexGridObject.GetComponent<Placeable>();

            if (placeable != null)
            {
                // Scenery colliding with the new object is removed in the next frame.
                placeable.DestroyCollidingHideableGameObjectsInNextFrame();
            }

            return placedBuilding;
        }
        #endregion

        #region Extra Selection & Cell Selection
        void BuildExtra(HexCell hexCell, ExtraCard extra)
        {
            if (extra.cardType != ExtraCardType.None && currentPreview != null)
            {
                // Extras have no range, so only the target cell's label is prepared.
                PreparePointsLabels(hexCell, 0);

                // The card's action runs before placement, so DestroyBuilding clears the cell
                // first.
                HandleExtraAction(hexCell, extra.cardType);

                Quaternion rotation = Quaternion.Euler(0, currentRotation.GetDegreeFromRotation(), 0);

                BuiltExtra builtExtra = new BuiltExtra(localPlayer.GetPlayerId(), null,
                    extra.cardType, currentRotation, hexCell.Coordinates);

                PlacedBuilding placedObject = PlaceExtra(builtExtra);

                gameMenu.ReduceExtraCardCount(extra.cardType);
                localPlayer.AddBuiltExtra(builtExtra);
                // Points are added before DeselectPreview resets the preview points.
                AddPoints(currentPreviewPoints);
                DeselectPreview(hexCell);

                StartPointsAnimation(hexCell, 0);

                placedObject.OnBuilt(hexCell);

                // Reselects the same card when the keep-selected setting is on and it is still the
                // local turn.
                HandleBuildEnd(() => SelectExtraCard(extra.cardType));
            }
        }

        public PlacedBuilding PlaceExtra(BuiltExtra builtExtra)
        {
            ExtraCard extra = Configurations._configs.extraCards.GetCardByType(builtExtra.extraType);
            HexCell hexCell = hexGrid.GetCell(builtExtra.coordinates);
            // The cell is marked with the extra's id and type before the object is spawned.
            hexCell.builtObjectId = builtExtra.extraId;
            hexCell.SetExtra(extra.cardType);

            PlacedBuilding placedObject = PlaceObject(hexCell, extra.prefab, extra.groundType, extra.changedMapBiome, builtExtra.rotation);
            hexCell.placedBuilding = placedObject;
            return placedObject;
        }

        void HandleExtraAction(HexCell cell, ExtraCardType type)
        {
            switch (type)
            {
                case ExtraCardType.DestroyBuilding:
                    // DestroyBuilding records the destroyed type in the game stats, then removes
                    // the object and the player's record; other card types have no action.
                    BuiltBuilding? builtBuildingToRemove = localPlayer.GetBuiltBuildings().FirstOrDefault(x => x.coordinates.Equals(cell.Coordinates));

                    if (builtBuildingToRemove != null)
                    {
                        localPlayer.AddGameStats(builtBuildingToRemove.Value.buildingType);
                        RemoveBuiltBuilding(builtBuildingToRemove.Value);
                        localPlayer.RemoveBuiltBuilding(builtBuildingToRemove.Value);
                    }
                    break;
                default:
                    break;
            }
        }

        public void RemoveBuiltExtra(HexCell cell)
        {
            // Only acts when the cell holds an extra; resets its type, id and biome and repaints
            // transitions.
            if (cell != null && cell.ExtraType != ExtraCardType.None)
            {
                DestroyObject(cell);
                cell.SetExtra(ExtraCardType.None);
                cell.builtObjectId = "";
                cell.CurrentBiome = cell.OriginalBiome;
                hexGrid.RepaintAllTransitions(cell, true);
            }
        }

        public void RemoveBuiltExtra(BuiltExtra extra)
        {
            // Looks the cell up from the record's coordinates.
            RemoveBuiltExtra(hexGrid.GetCell(extra.coordinates));
        }

        PlacedBuilding PlaceObject(HexCell hexCell, GameObject prefab, GroundType groundType, HexCellBiome changedMapBiome, Rotation rotation)
        {
            // A null prefab leaves the cell untouched and returns null.
            if (prefab != null)
            {
                #region Get World Position & Rotation
                Vector3 position;

                // Water-ground objects sit at the water height; every other ground type sits on
                // the cell position.
                switch (groundType)
                {
                    case GroundType.Normal:
                    case GroundType.Keep:
                    default:
                        position = hexCell.Position;
                        break;
                    case GroundType.Water:
                        position = new Vector3(hexCell.Position.x, hexCell.WaterLevel * 2f - 0.1f, hexCell.Position.z);
                        break;
                }

                Quaternion prefabRotation = Quaternion.Euler(0, rotation.GetDegreeFromRotation(), 0);
                #endregion
                #region Place HexGrid Object
                GameObject placedHexGridObject = ObjectPool.Spawn(prefab, position, prefabRotation, buildingsContainer);
                #endregion
                hexCell.builtObject = placedHexGridObject;

                // A feature standing on the cell is counted in the game stats before it is
                // removed.
                if (hexCell.CurrentFeatureType != HexCellFeature.None)
                {
                    localPlayer.AddGameStats(hexCell.CurrentFeatureType);
                }

                // remove feature
                hexCell.SetCurrentFeature(HexCellFeature.None);

                if (hexCell.featureObject != null)
                {
                    Destroy(hexCell.featureObject);
                    hexCell.featureObject = null;
                }

                // A biome change repaints the transitions so neighbouring cells blend with it.
                if (changedMapBiome != HexCellBiome.None)
                {
                    hexCell.CurrentBiome = changedMapBiome;
                    hexGrid.RepaintAllTransitions(hexCell, true);
                }

                PlacedBuilding placedBuilding = placedHexGridObject.GetComponent<PlacedBuilding>();

                hexCell.placedBuilding = placedBuilding;

                if (placedBuilding != null)
                {
                    placedBuilding.OnPlaced();
                }

                // Scenery colliding with the new object is removed in the next frame.
                Placeable placeable = placedHexGridObject.GetComponent<Placeable>();

                if (placeable != null)
                {
                    placeable.DestroyCollidingHideableGameObjectsInNextFrame();
                }

                return placedBuilding;
            }

            return null;
        }

        void DestroyObject(HexCell hexCell)
        {
            if (hexCell != null && hexCell.builtObject != null)
            {
                // Returns the object to the pool by building type and restores the original biome;
                // the cell's type and id are reset by the callers.
                ObjectPool.DespawnBuildingByType(hexCell.builtObject, hexCell.BuildingType);
                hexCell.CurrentBiome = hexCell.OriginalBiome;
            }
        }
        #endregion

        void HandleBuildEnd(Action keepSelectedCallback)
        {
            GameOverState gameOver = localPlayer.GetGameOverState();
            // Continues only while running or already won; any other state skips the reselect and
            // button refresh.
            if(gameOver == GameOverState.running || gameOver == GameOverState.ChallengeWon || gameOver == GameOverState.MPWon)
            {
                if (GameSettings.gameSettings.keepBuildingsSelected && localPlayer.hasTurn)
                {
                    keepSelectedCallback?.Invoke();
                }

                UpdateEndCurrentTurnButton();
            }
        }

        /// <summary>
        /// Mirror's Client attribute stops this method from running when no client is active.
        /// </summary>
        [Client]
        public void CheckMergedBuilding(HexCell hexCell, BuildingType buildingType)
        {
            #region Check Merged Buildings
            // Every merged building whose recipe includes the built type is considered, and the
            // shapes of each around the cell are collected.
            List<MergedBuilding> allMergedBuildingsWithType = Configurations._configs.mergedBuildings.GetMergedBuildingsWithBuilding(buildingType);

            List<MergedBuildingFormationOnMap> availableAreaFormations = new List<MergedBuildingFormationOnMap>();

            foreach (MergedBuilding mergedBuilding in allMergedBuildingsWithType)
            {
                availableAreaFormations.AddRange(hexCell.GetAllBuildingsInMergedBuildingShape(mergedBuilding));
            }

            List<MergedBuildingFormationOnMap> availableFormationOnMap = new List<MergedBuildingFormationOnMap>();
            List<MergedBuilding> availableMergedBuildings = new List<MergedBuilding>();

            // Each candidate area is tested against every considered recipe, respecting whether
            // that recipe may be mirrored; similar formations already collected are skipped, and
            // the two lists stay index-aligned as pairs.
            foreach (MergedBuilding mergedBuilding in allMergedBuildingsWithType)
            {
                foreach (MergedBuildingFormationOnMap availableArea in availableAreaFormations)
                {
                    if (mergedBuilding.GetRotatedFormations().ContainsSimilarFormation(availableArea.formation, mergedBuilding.canBeMirrored))
                    {
                        Debug.LogFormat("GAME: CheckMergedBuilding: {0} with {1}", mergedBuilding.mergedBuildingType, buildingType);
                        if (!availableFormationOnMap.ContainsSimilarFormation(availableArea, mergedBuilding.canBeMirrored))
                        {
                            availableFormationOnMap.Add(availableArea);
                            availableMergedBuildings.Add(mergedBuilding);
                        }
                    }
                }
            }

            // When several merges are possible, one pair is picked at random and only that one is
            // built.
            if (availableFormationOnMap.Count > 0)
            {
                int index = Helper.RandomRange(0, availableFormationOnMap.Count);
                MergeBuildings(availableMergedBuildings[index], availableFormationOnMap[index]);
            }
            #endregion
        }

        public void MergeBuildings(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap)
        {
            // The notification is added before placement, then rewards follow: extra cards,
            // buildings and points.
            Debug.LogFormat("GAME: MergeBuildings -> {0}", mergedBuilding.mergedBuildingType);
            gameMenu.AddMergedBuildingNotificationEntry(mergedBuilding);
            PlaceMergedBuilding(mergedBuilding, formationOnMap);
            AddExtraCards(mergedBuilding.extraCardReward);
            AddDeckBuildings(mergedBuilding.buildingReward);
            AddMergedBuildingPoints(mergedBuilding, formationOnMap);
        }


        public KeepUpgradeStep GetCurrentKeepUpgradeStep()
        {
            // Keep upgrade step for the player's current keep level in this map.
            return currentMapInfo.GetKeepUpgradeStepByLevel(localPlayer.GetCurrentKeepLevel());
        }

        public KeepUpgradeStep GetNextKeepUpgradeStep()
        {
            // Step for the keep level one above the current one.
            return currentMapInfo.GetKeepUpgradeStepByLevel(localPlayer.GetCurrentKeepLevel() + 1);
        }

        [Client]
        public void CheckUpgradeKeep(int level, bool triggerNotification = true)
        {
            // Keep upgrades exist only in Free and Multiplayer.
            if (GameData.loadedData.GetCurrentGameMode() == GameMode.Free || GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                List<BuiltBuilding> builtKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.GetPlayerId(), BuildingType.Keep);

                // Requires exactly one own keep; with none or several, the keep controls are reset
                // to level 0.
                if (builtKeeps.Count == 1)
                {
                    bool buttonUpKeepIsVisible = false;
                    BuiltBuilding keep = builtKeeps[0];
                    HexCell hexCell = hexGrid.GetCell(keep.coordinates);
                    BuildingButton upgradeButton = gameMenu.inWorldUiPoolingSystem.GetPooledBuildingButton(hexCell);

                    KeepUpgradeStep currentKeepUpgradeStep = GetCurrentKeepUpgradeStep();
                    KeepUpgradeStep? nextKeepUpgradeStep = GetNextKeepUpgradeStep();

                    // An upgrade is offered when the next step changes the keep variant and the
                    // player's level has reached that step's level; e.g. current step at 5 and
                    // next at 8 show the button from level 8, while level 7 only updates the
                    // progress bar.
                    if (nextKeepUpgradeStep != null && currentKeepUpgradeStep.keepVariant != nextKeepUpgradeStep.Value.keepVariant)
                    {
                        if (nextKeepUpgradeStep.Value.level <= level)
                        {
                            buttonUpKeepIsVisible = true;

                            if (triggerNotification)
                            {
                                TriggerKeepUpgradeNotification(nextKeepUpgradeStep.Value);
                            }

                            // The keep's in-world button shows the configured upgrade text and
                            // icon.
                            upgradeButton.SetContent(Configurations._configs.buildings.upgradeLoca, Configurations._configs.buildings.upgradeIcon);
                        }
                        gameMenu.UpdateKeepProgress(level, currentKeepUpgradeStep.level, nextKeepUpgradeStep.Value.level);
                    }

                    // Without an upgrade the in-world button goes back to the pool.
                    if (!buttonUpKeepIsVisible)
                    {
                        upgradeButton.HidePooledObject();
                    }

                    gameMenu.EnableKeepUpgradeButton(buttonUpKeepIsVisible);
                    gameMenu.SetKeepLevelButton(currentKeepUpgradeStep.keepLevel);
                }
                else
                {
                    gameMenu.EnableKeepUpgradeButton(false);
                    gameMenu.SetKeepProgress(0);
                    gameMenu.SetKeepLevelButton(0);
                }
            }
        }

        public void UpgradeKeep()
        {
            List<BuiltBuilding> builtKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.GetPlayerId(), BuildingType.Keep);

            // Upgrades only with exactly one own keep; several keeps log an error and nothing
            // changes.
            if (builtKeeps.Count == 1)
            {
                KeepUpgradeStep? nextKeepUpgradeStep = GetNextKeepUpgradeStep();
                if (nextKeepUpgradeStep != null)
                {
                    BuiltBuilding oldBuiltKeep = builtKeeps[0];
                    KeepUpgradeStep newKeepUpgradeStep = nextKeepUpgradeStep.Value;


                    // The keep object is swapped only when the keep level changes: the record is
                    // copied with the new variant's prefab index and zero points, placed again,
                    // and replaced in the player's list.
                    if (localPlayer.GetCurrentKeepLevel() != newKeepUpgradeStep.keepLevel)
                    {
                        Debug.LogFormat("GAME: UpgradeKeep -> {0}", newKeepUpgradeStep.keepVariant);

                        Building keep = Configurations._configs.buildings.GetBuildingByType(BuildingType.Keep);
                        int keepIndex = keep.prefabs.FirstIndex(x => x.buildingVariant == newKeepUpgradeStep.keepVariant);

                        BuiltBuilding newBuiltKeep = new BuiltBuilding(oldBuiltKeep);
                        newBuiltKeep.prefabIndex = keepIndex;
                        newBuiltKeep.points = 0;

                        // A keep upgrade always forces a fresh deck draw.
                        rollNewRandomDecks = true;

                        RemoveBuiltBuilding(oldBuiltKeep);
                        PlaceBuilding(newBuiltKeep).OnUpgraded(hexGrid.GetCell(newBuiltKeep.coordinates));
                        localPlayer.ReplaceBuilding(oldBuiltKeep, newBuiltKeep);

                        // Set after placement, so CheckNewlyUnlockedDecks below finds the keep
                        // level above the previous one and adds its unlocks.
                        localPlayer.SetCurrentKeepLevel(newKeepUpgradeStep.keepLevel);

                        gameMenu.AddKeepHasBeenUpgradedNotificationEntry(nextKeepUpgradeStep.Value.keepLevel);
                    }

                    // Unlocks and keep UI are refreshed even when the keep level did not change.
                    CheckNewlyUnlockedDecks();
                    CheckUpgradeKeep(localPlayer.GetCurrentLevel());
                }
            }
            else if (builtKeeps.Count > 1)
            {
                Debug.LogErrorFormat("GAME: TryUpgradeKeep - Invalid keep count");
            }
        }
        
        public void FocusKeep()
        {
            // Expects at least one own keep, since the first entry is read directly; the camera
            // centres on its cell at the configured zoom.
            List<BuiltBuilding> builtKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.playerData.playerId, BuildingType.Keep);
            BuiltBuilding oldBuiltKeep = builtKeeps[0];
            HexMapCamera.FocusStatic(hexGrid.GetCell(oldBuiltKeep.coordinates).Position, Configurations._configs.buildings.keepUpgradeZoomLevel);
        }

        public bool HasKeep()
        {
            // True when the local player owns at least one keep.
            List<BuiltBuilding> builtKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.playerData.playerId, BuildingType.Keep);
            if(builtKeeps.Count <= 0)
            {
                return false;
            }
            return true;
        }

        void AddMergedBuildingPoints(MergedBuilding mergedBuilding, MergedBuildingFormationOnMap formationOnMap)
        {
            // Only positive rewards create a label and add points.
            if (mergedBuilding.pointsReward > 0)
            {
                PointsLabelAnimated pointsLabelAnimated = currentGame.gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(formationOnMap.centerCell, PointsLabelBuildingType.MergedBuilding);
                // CheckAndHandleGameOverState is passed to the label as its callback.
                pointsLabelAnimated.SetTotalMBPoints(mergedBuilding.pointsReward, CheckAndHandleGameOverState);

                // The label is placed at the average of the centre and every included neighbour
                // position; with the centre and two neighbours the summed positions are divided by
                // 3.
                UnityEngine.Vector3 pointsAddPosition;
                pointsAddPosition = formationOnMap.centerCell.Position;
                int neighborAmount = 1;
                foreach (HexDirection direction in Enum.GetValues(typeof(HexDirection)))
                {
                    if (formationOnMap.formation.outerBuildings[(int)direction] != BuildingType.None)
                    {
                        HexCell neighbor = formationOnMap.centerCell.GetNeighbor(direction);
                        if (neighbor != null)
                        {                            
                            pointsAddPosition += neighbor.Position;
                            neighborAmount++;
                        }
                    }
                }
                Vector3 centerPosition = pointsAddPosition / neighborAmount;
                pointsLabelAnimated.SetCustomPosition(centerPosition);

                // The points themselves are added at once, independent of the label animation.
                AddPoints(mergedBuilding.pointsReward);
            }
        }

        void PreparePointsLabels(HexCell hexCell, int range)
        {
            // Every previewed range cell, except the built one, whose label holds range points is
            // prepared to animate toward the built cell.
            foreach (HexCoordinates coordinates in previewRangeCoordinates)
            {
                HexCell cell = hexGrid.GetCell(coordinates);
                PointsLabel pointsLabel = gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(cell);

                if (cell != hexCell && pointsLabel.HasRangePoints)
                {
                    pointsLabel.PrepareRangeLabelAnimation(cell, hexCell);
                }
            }

            // The built cell's label gets the range and CheckCurrentState as its callback.
            gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabel(hexCell).PrepareLabelAnimation(hexCell, range, CheckCurrentState);
        }

        void StartPointsAnimation(HexCell hexCell, int range)
        {
            // With a range, an animation object calls back as it reaches cells and when it
            // finishes; without one, the centre is handled at once with range 0.
            if (range > 0)
            {
                PointsAndReachAnimation anim = Instantiate(pointsAndReachAnimation, hexCell.Position, Quaternion.identity);
                anim.StartAnimation(hexCell, range, OnHexCellPointsReached, OnRangeAnimationComplete);
            }
            else
            {
                OnHexCellPointsReached(hexCell, 0);
            }
        }

        void OnHexCellPointsReached(HexCell hexCell, int range)
        {
            // Plays the existing range labels within the range, except the centre, and sums their
            // points; labels of 2 and 3 add 5 to the centre label.
            int addRangePoints = 0;
            if(range > 0)
            {
                foreach (HexCoordinates coordinates in hexCell.GetCellCoordsOfRange(range))
                {
                    HexCell cell = hexGrid.GetCell(coordinates);
                    if (cell != null && cell != hexCell)
                    {
                        PointsRangeLabelAnimated pointsRageLabelAnimated = gameMenu.inWorldUiPoolingSystem.GetExistingPooledPointsRangeLabelAnimated(cell, hexCell);

                        if (pointsRageLabelAnimated != null && pointsRageLabelAnimated.HasRangePoints)
                        {
                            pointsRageLabelAnimated.PlayAnimations();
                            addRangePoints += pointsRageLabelAnimated.RangePoints;
                        }                
                    }
                }
            }
            // The centre label receives the summed range points, 0 when there is no range.
            gameMenu.inWorldUiPoolingSystem.GetPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.Building).AddAnimationRangePoints(addRangePoints);
        }

        void OnRangeAnimationComplete(HexCell hexCell)
        {
            // Finishes the centre label's counting once the range animation ends, if that label
            // still exists.
            PointsLabelAnimated pointsLabelAnimated = gameMenu.inWorldUiPoolingSystem.GetExistingPooledPointsLabelAnimated(hexCell, PointsLabelBuildingType.Building);
            if (pointsLabelAnimated != null)
            {
                pointsLabelAnimated.FinishCountingAnimationPoints();
            }
        }

        public void OnPlayerPointsChanged(NetworkPlayer player, int currentPoints, int previousDeckThreshhold = 0, int currentDeckThreshhold = 0)
        {
            Debug.LogFormat("GAME - OnPlayerPointsChanged: {0}, {1}", player.GetPlayerDisplayName(), currentPoints);
            // Only multiplayer shows the per-player scoreboard.
            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                gameMenu.CreateOrUpdatePlayersPoints(player.playerData, currentPoints, player.isLocalPlayer, player.hasLostMultiplayer);
            }
        }

        public void SetPoints(int points, Action callback = null)
        {
            // The change is reported before the points are set: from 40 to 55 reports 15.
            GameManager.AddNewPoints(points - localPlayer.GetCurrentPoints());

            // Read before the change so a fresh deck draw is forced only when the deck threshold
            // is newly crossed.
            bool couldStartDeckSelection = localPlayer.HasReachedMinDeckPoints();

            localPlayer.SetPoints(points);
            gameMenu.SetCurrentPoints(localPlayer.GetCurrentPoints());

            if (localPlayer.HasReachedMinDeckPoints() && !couldStartDeckSelection)
            {
                rollNewRandomDecks = true;
            }
        }

        public void AddPoints(int points) // From Built Building, From Built Extra, From Merged Building
        {
            // Shared by built buildings, built extras and merged buildings.
            int new_points = localPlayer.GetCurrentPoints() + points;
            SetPoints(new_points);
        }

        public void AddToCurrentLevel(int levels = 1)
        {
            // Raises the level by the given amount, 1 by default.
            int new_level = localPlayer.GetCurrentLevel() + levels;
            SetCurrentLevel(new_level);
        }

        public void SetCurrentLevel(int level)
        {
            localPlayer.SetCurrentLevel(level);
            // Keep upgrade availability depends on the new level, so it is checked first.
            CheckUpgradeKeep(level);

            gameMenu.SetCurrentDeckThreshhold(localPlayer.GetPreviousDeckThreshhold(), localPlayer.GetCurrentMinimumPoints());

            // Storing the current keep level as previous means later unlock checks only add keep
            // unlocks for an upgrade made after this point.
            localPlayer.SetPreviousKeepLevel(localPlayer.GetCurrentKeepLevel());

            // Level-based deck unlocks are checked last, after the level and thresholds are
            // updated.
            CheckNewlyUnlockedDecks();
        }

        public float GetCoverage()
        {
            List<BuiltBuilding> builtBuildings = localPlayer.GetBuiltBuildings();
            // Counts land and water buildings separately from the player's records.
            float buildingsCount = builtBuildings.GetBuiltBuildingsByGroundType(GroundType.Land).Count;
            float waterBuildingsCount = builtBuildings.GetBuiltBuildingsByGroundType(GroundType.Water).Count;

            // Percentage of buildable cells covered: 12 land and 3 water buildings over 50 land
            // and 10 water cells give 100 * 15 / 60 = 25.
            return 100 * ((buildingsCount + waterBuildingsCount) / (buildableLandCells + buildableWaterCells));
        }
        #region Notifications
        public void AddNotificationEntryData(NotificationEntryData notificationEntryData)
        {
            // Notification entries are stored on the local player.
            localPlayer.AddNotificationEntryData(notificationEntryData);
        }

        public List<NotificationEntryData> GetNotificationEntryData()
        {
            return localPlayer.GetNotificationEntryData();
        }
        #endregion
        // Multiplayer -------------------------------
        #region Multiplayer
        public void OnPlayersListChanged(List<NetworkPlayer> players)
        {
            // The player list is shown only in multiplayer.
            Debug.LogFormat("GAME - OnPlayersListChanged");
            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                gameMenu.UpdatePlayers(players);
            }
        }

        public void DisableMultiplayerComponents()
        {
            Debug.LogFormat("GAME - DisableMultiplayerComponents");
            // In multiplayer, hides the deck selection and disables the deck and keep upgrade
            // buttons, including the keep's in-world button when exactly one keep exists.
            if (GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                gameMenu.HideNewDeckSelection();
                gameMenu.EnableDeckSelectionButton(false);
                gameMenu.EnableKeepUpgradeButton(false);
         
                List<BuiltBuilding> builtKeeps = localPlayer.GetOwnBuiltBuildings().GetAllOwnByType(localPlayer.GetPlayerId(), BuildingType.Keep);
                if (builtKeeps.Count == 1)
                {
                    HexCell hexCell = hexGrid.GetCell(builtKeeps[0].coordinates);
                    BuildingButton upgradeButton = gameMenu.inWorldUiPoolingSystem.GetPooledBuildingButton(hexCell);
                    upgradeButton.HidePooledObject();
                }
            }
        }

        public void EndMultiplayerGame(List<NetworkPlayer> players)
        {
            Debug.LogFormat("GAME - EndMultiplayerGame");
            if(GameData.loadedData.gameMode == GameMode.Multiplayer)
            {
                // Shows the game over panel, hides the map rating panel and disables the remaining
                // multiplayer controls.
                gameMenu.ShowMultiplayerGameOverPanel(players);
                gameMenu.ShowMapRatingPanel(false);
                DisableMultiplayerComponents();
            }
        }
        #endregion

        /// <summary>
        /// Number of the cell the preview was last computed for; -1 means none, which makes the
        /// next ShowPreview recompute.
        /// </summary>
        int previousHexCellNumber = -1;
    }
}
