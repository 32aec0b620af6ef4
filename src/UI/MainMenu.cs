/*
 * Runs the main menu. Initialize removes the loading screen, stops any network session, gives the
 * panels callbacks that record the player's seed, map preset and challenge, and enables the
 * continue buttons only when a save loads. Single-player starts store a GameData in the static
 * GameData.loadedData and load the game scene, usually behind an overlay fade. In a lobby the host
 * sends its map settings to clients by RPC on each change and when a player starts. On start it
 * sends the GameData to remote players and changes the server scene once every player has
 * confirmed. OnDestroy removes the handlers that Initialize subscribes.
 */
using DG.Tweening;
using Mirror;
using Steamworks;
using System;
using System.Collections.Generic;
using Terrascape.Steamworks;
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.Networking;
using TerraScape.Settings;
using TerraScape.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static TerraScape.Utilities.SceneLoader;
using PlayerInput = UnityEngine.InputSystem.PlayerInput;
using NetworkManager = TerraScape.Networking.NetworkManager;

namespace TerraScape.UI
{
    public class MainMenu : MonoBehaviour
    {
        [Header("Locas")]
        [SerializeField] private string quitHeadingLoca = "ui_quit_game_heading";
        [SerializeField] private string quitTextLoca = "ui_quit_game_text";
        [SerializeField] private string yesLoca = "ui_yes";
        [SerializeField] private string noLoca = "ui_no";

        [Header("Defaults")]
        [SerializeField] private MapSize defaultMapSize = MapSize.Medium;
        [SerializeField] private MapSize defaultMulitplayerMapSize = MapSize.Medium;

        [Header("Buttons")]
        [SerializeField] private Button continueButton = default;
        [SerializeField] private Button autosaveContinueButton = default;

        [Header("Panels")]
        [SerializeField, FormerlySerializedAs("settings")] private SettingsPanel settingsPanel;
        [SerializeField] private NewGamePanel newGamePanel;
        [SerializeField] private ChallengePathPanel challengePathPanel;
        [SerializeField] private TabPanel multiplayerPanel;
        [SerializeField] private MultiplayerHostPanel multiplayerHostPanel;
        [SerializeField] private MultiplayerJoinPanel multiplayerJoinPanel;
        [SerializeField] private DialogPanel yesNoDialog;
        [SerializeField] private MapShape defaultMapShape;
        [SerializeField] private MapShape defaultMultiplayerMapShape;
        [SerializeField] private OverlayPanel overlayPanel;

        /// <summary>
        /// A null seed means no custom seed was entered; the seed save methods never store an empty
        /// string.
        /// </summary>
        private string customSeed;
        private string customMultiplayerSeed;

        /// <summary>
        /// These are the current single-player choices, written by SaveMapPreset and read when
        /// SelectStartNew builds the GameData. Initialize resets only size and shape to the
        /// serialized defaults; the other three keep their values.
        /// </summary>
        private MapSize mapSize = MapSize.Medium;
        private MapShape mapShape = default;
        private LandscapeType landscape = LandscapeType.MixedLandscape;
        private int elevationOffset = 0;
        private Vector2 normalizedCurveOffset = Vector2.zero;

        /// <summary>
        /// These are the current multiplayer lobby choices, written by SaveMultiplayerMapPreset and
        /// sent to clients by the update methods below.
        /// </summary>
        private MapSize mulitplayerMapSize = MapSize.Medium;
        private MapShape multiplayerMapShape = default;
        private LandscapeType multiplayerLandscape = LandscapeType.MixedLandscape;
        private Challenge currentChallenge;
        private Resolution[] resolutions;
        private PlayerInput playerInput;
        private InputActions inputActions;

        /// <summary>
        /// Holds the ids of players that have confirmed receiving the loaded GameData. Each id is
        /// stored once, and OnLoadedDataIsSynced compares the count with the number of players.
        /// </summary>
        private List<string> loadedDataSynchedPlayerIds = new List<string>();

        private void Awake()
        {
            // Keeps the menu covered until Initialize fades the overlay out.
            overlayPanel.SetToOpaque();

            // If no loading screen exists yet, one is created once the GameManager reports that
            // its initialization is complete.
            if (!LoadingScreen.Exists)
                GameManager.onInitializationComplete += CreateLoadingScreen;
        }

        private void Start()
        {
        }

        private void CreateLoadingScreen(GameManager gameManager)
        {
            LoadingScreen.Create(Scene.MainMenuScene, "MainMenu");
            // The handler removes itself after its first call, so each subscription creates the
            // screen only once.
            GameManager.onInitializationComplete -= CreateLoadingScreen;
        }

        public void Initialize()
        {
            // Removes the loading screen and starts the fade that reveals the menu.
            LoadingScreen.DestroyScreen();
            overlayPanel.StartFadeOut(null);
            // reset network stuff first: a host left running by the last game would otherwise
            // receive the lobby's game data while the preset panels fill
            NetworkManager._networkManager.Stop();
            // fill settings panel
            settingsPanel.Intitialize();
            // fill panels with stuff
            newGamePanel.Initialize(SelectStartNew, SaveCustomSeed, SaveMapPreset);
            challengePathPanel.Initialize(SelectStartChallenge, SaveChallenge);
            multiplayerHostPanel.Initialize(SelectStartNewMultiplayer, SaveCustomMultiplayerSeed, SaveMultiplayerMapPreset);
            multiplayerJoinPanel.Initialize();

            // Map size and shape return to the serialized defaults each time the menu initializes.
            mapSize = defaultMapSize;
            mapShape = defaultMapShape;
            mulitplayerMapSize = defaultMulitplayerMapSize;
            multiplayerMapShape = defaultMultiplayerMapShape;
            CheckContinue();
            CheckAutosaveContinue();

            CurrentSettings.ApplyAllCurrentSettings(settingsPanel.audioMixer);

            InitializeInputActions();

            // These handlers keep the lobby in sync: starting players get the host's settings,
            // received settings reach the join panel, and remote confirmations of loaded data are
            // counted.
            NetworkManager._networkManager.onPlayerStarted += OnPlayerStarted;
            NetworkManager._networkManager.onGameDataUpdated += OnGameDataUpdated;
            NetworkManager._networkManager.onLoadedGameDataSet += OnLocalGameDataSet;
            NetworkManager._networkManager.onClientLoadedGameDataSet += OnClientLoadedGameDataSet;

            // Lobby joins started from outside the game are only handled when Steam is initialized
            // in a Steam project; OnDestroy unsubscribes under the same condition.
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                SteamLobby.onJoinLobbyFromOutside += OnJoinedLobbyFromOutside;
                SteamLobby.CheckSteamLauchParams();
            }
        }

        private void OnDestroy()
        {
            // The network manager is reached through a static field, so without these removals it
            // would keep calling handlers on a destroyed menu.
            NetworkManager._networkManager.onPlayerStarted -= OnPlayerStarted;
            NetworkManager._networkManager.onGameDataUpdated -= OnGameDataUpdated;
            NetworkManager._networkManager.onLoadedGameDataSet -= OnLocalGameDataSet;
            NetworkManager._networkManager.onClientLoadedGameDataSet -= OnClientLoadedGameDataSet;
            if (SteamManager.IsSteamProject && SteamManager.Initialized)
            {
                SteamLobby.onJoinLobbyFromOutside -= OnJoinedLobbyFromOutside;
            }
        }

        #region Input
        private void InitializeInputActions()
        {
            playerInput = GetComponent<PlayerInput>();

            inputActions = new InputActions();
            // Only the UI action map is enabled, and its Cancel action is routed to Input_Cancel.
            inputActions.UI.Enable();
            inputActions.UI.Cancel.performed += Input_Cancel;
        }

        private void Input_Cancel(InputAction.CallbackContext context)
        {
        }
        #endregion

        public void CheckContinue()
        {
            // A menu without this button skips the save check.
            if (continueButton == null)
                return;

            CheckContinueSaveGame(continueButton);
        }

        public void CheckAutosaveContinue()
        {
            if (autosaveContinueButton == null)
                return;

            CheckContinueSaveGame(autosaveContinueButton, true);
        }

        /// <summary>
        /// The button is only enabled when a save loads and its version is valid; a failed load
        /// disables it. A save without a version leaves loadedData null (GameData.ApplyLoadedData).
        /// </summary>
        private void CheckContinueSaveGame(Button continueButton, bool autosave = false)
        {
            (GameData.loadedData ?? new GameData()).Load((gameData) =>
            {
                continueButton.interactable = gameData != null && gameData.isValidSaveGameVersion;
            }, () =>
            {
                continueButton.interactable = false;
            }, autosave);
        }

        public void SaveCustomSeed(TMP_InputField customSeedInput)
        {
            // An empty field stores null rather than an empty string, so clearing the field drops
            // a seed entered earlier.
            if (customSeedInput.text.Length > 0)
                customSeed = customSeedInput.text;
            else
                customSeed = null;
        }

        public void SaveMapPreset(MapSize mapSize, MapShape mapShape, LandscapeType landscape, int elevationOffset, Vector2 normalizedCurveOffset)
        {
            this.mapSize = mapSize;
            this.mapShape = mapShape;
            this.landscape = landscape;
            this.elevationOffset = elevationOffset;
            this.normalizedCurveOffset = normalizedCurveOffset;
        }

        public void SelectStartNew()
        {
            // The start is wrapped in a callback so the scene load begins only after the overlay
            // has faded in, or at once when there is no overlay.
            Action setLoadedData = () =>
            {
                // start a new game
                GameManager.TryShowLoadingScreen();
                // The GameData is stored in the static loadedData before the scene load is
                // requested, so it is already set when the game scene loads.
                GameData gameData = new GameData(mapSize, mapShape, landscape, elevationOffset, normalizedCurveOffset, GameMode.Free, customSeed);
                GameData.loadedData = gameData;
                LoadAddressableSceneStatic(Scene.GameScene);
            };
            if (overlayPanel != null)
                overlayPanel.StartFadeIn(setLoadedData);
            else
                setLoadedData();
        }

        public void SaveChallenge(Challenge challenge)
        {
            currentChallenge = challenge;
        }

        public void SelectStartChallenge()
        {
            // Nothing happens until SaveChallenge has stored a challenge.
            if (currentChallenge != null)
            {
                Action setLoadedData = () =>
                {
                    // start a new game
                    GameManager.TryShowLoadingScreen();
                    GameData gameData = new GameData(currentChallenge);
                    GameData.loadedData = gameData;
                    LoadAddressableSceneStatic(Scene.GameScene);
                };
                if (overlayPanel != null)
                    overlayPanel.StartFadeIn(setLoadedData);
                else
                    setLoadedData();
            }
        }

        public void StartChallenge(Challenge challenge)
        {
            // Unlike SelectStartChallenge, this starts at once, with no fade and no loading screen
            // call.
            GameData gameData = new GameData(challenge);
            GameData.loadedData = gameData;
            LoadAddressableSceneStatic(Scene.GameScene);
        }

        public void SaveCustomMultiplayerSeed(TMP_InputField customSeedInput)
        {
            if (customSeedInput.text.Length > 0)
                customMultiplayerSeed = customSeedInput.text;
            else
                customMultiplayerSeed = null;
            // Each change is pushed to the clients immediately; UpdateMultiplayerGameData does
            // nothing unless this instance is the host.
            UpdateMultiplayerGameData();
        }

        public void SaveMultiplayerMapPreset(MapSize mapSize, MapShape mapShape, LandscapeType landscape)
        {
            mulitplayerMapSize = mapSize;
            multiplayerMapShape = mapShape;
            multiplayerLandscape = landscape;
            UpdateMultiplayerGameData();
        }

        private void OnJoinedLobbyFromOutside(CSteamID lobbyId)
        {
            // The multiplayer panel opens first; the join panel is shown and joins the Steam lobby
            // only inside the callback passed to ActivateContent.
            multiplayerPanel.ActivateContent(true, () =>
            {
                multiplayerJoinPanel.SetContentActive(true);
                multiplayerJoinPanel.JoinServerSteam(lobbyId);
            }, true);
        }

        public TabPanel GetMultiplayerPanel()
        {
            return multiplayerPanel;
        }

        [Server]
        public void SelectStartNewMultiplayer()
        {
            // Like every [Server] method in this class, it logs a warning and returns when no
            // server is active.
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::SelectStartNewMultiplayer()' called when server was not active");
                return;
            }
            GameData gameData = new GameData(mulitplayerMapSize, multiplayerMapShape, multiplayerLandscape, elevationOffset, normalizedCurveOffset, GameMode.Multiplayer, customMultiplayerSeed);
            GameData.loadedData = gameData;
            // The host keeps its own copy in loadedData, then sends the copy to every remote
            // player.
            SetLoadedGameDataForAllPlayers(gameData);

            // In a Steam build the lobby is also made unjoinable once the data has been sent.
            if (SteamManager.Initialized && SteamManager.IsSteamProject)
            {
                GameData.loadedData = gameData;
                SteamLobby.SetLobbyJoinable(false);
            }

            // The host marks itself as synced directly, because SetLoadedGameDataForAllPlayers
            // skips the local player. With the host alone in the lobby, this call already starts
            // the game.
            OnClientLoadedGameDataSet(NetworkManager._networkManager.hostPlayer);
        }

        [Server]
        public void OnLoadedDataIsSynced()
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::OnLoadedDataIsSynced()' called when server was not active");
                return;
            }

            // For example, three players need three distinct ids, the host's plus both clients';
            // until then each call returns without starting.
            if (loadedDataSynchedPlayerIds.Count >= NetworkManager._networkManager.numPlayers)
            {
                // Shows the loading screen, then has the network manager switch the server and its
                // clients to the game scene, looked up by name.
                Action startGame = () =>
                {
                    GameManager.TryShowLoadingScreen();
                    NetworkManager._networkManager.ServerChangeScene(GetSceneName(Scene.GameScene));
                };

                if (overlayPanel != null)
                    overlayPanel.StartFadeIn(startGame);
                else
                    startGame();
            }
        }

        private void UpdateMultiplayerGameData()
        {
            // NetworkClient.activeHost is true only on the host, so clients never broadcast
            // settings.
            if (NetworkClient.activeHost)
                UpdateGameDataForAllPlayers(mulitplayerMapSize, multiplayerMapShape, multiplayerLandscape, customMultiplayerSeed);
        }

        private void OnPlayerStarted(NetworkPlayer player)
        {
            // A remote player that starts in the host's lobby gets the current settings, so a
            // player arriving after a change still sees the current choices. The host's own player
            // is skipped.
            if (NetworkClient.activeHost && !player.isLocalPlayer)
                UpdateGameDataForPlayer(player.playerData.playerId, mulitplayerMapSize, multiplayerMapShape, multiplayerLandscape, customMultiplayerSeed);
        }

        [Server]
        public void UpdateGameDataForAllPlayers(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::UpdateGameDataForAllPlayers(TerraScape.Configs.MapSize,TerraScape.Configs.MapShape,TerraScape.Configs.LandscapeType,System.String)' called when server was not active");
                return;
            }
            // Unlike SetLoadedGameDataForAllPlayers, this method skips no player.
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                player.RpcUpdateGameData(mapSize, mapShape, landshape, seed);
        }

        [Server]
        public void UpdateGameDataForPlayer(string playerId, MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::UpdateGameDataForPlayer(System.String,TerraScape.Configs.MapSize,TerraScape.Configs.MapShape,TerraScape.Configs.LandscapeType,System.String)' called when server was not active");
                return;
            }
            // Only the player with the given id gets the RPC. An empty id matches nobody, and the
            // local player is excluded even if its id matches.
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                if (!string.IsNullOrEmpty(playerId) && playerId.Equals(player.GetPlayerId()) &&
                    !NetworkManager._networkManager.localPlayer.GetPlayerId().Equals(player.GetPlayerId()))
                    player.RpcUpdateGameData(mapSize, mapShape, landshape, seed);
        }

        public void OnGameDataUpdated(MapSize mapSize, MapShape mapShape, LandscapeType landshape, string seed)
        {
            // Forwards the settings received from the network to the join panel, which displays
            // them.
            multiplayerJoinPanel.UpdateGameData(mapSize, mapShape, landshape, seed);
        }

        [Server]
        public void SetLoadedGameDataForAllPlayers(GameData gameData)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::SetLoadedGameDataForAllPlayers(TerraScape.Gameplay.GameData)' called when server was not active");
                return;
            }
            // The local player is skipped because the host has already set GameData.loadedData
            // itself.
            foreach (NetworkPlayer player in NetworkManager._networkManager.connectedPlayers)
                if (!NetworkManager._networkManager.localPlayer.GetPlayerId().Equals(player.GetPlayerId()))
                    player.RpcSetLoadedGameData(gameData);
        }

        public void OnLocalGameDataSet(GameData gameData)
        {
        }

        [Server]
        public void OnClientLoadedGameDataSet(NetworkPlayer player)
        {
            if (!NetworkServer.active)
            {
                Debug.LogWarning("[Server] function 'System.Void TerraScape.UI.MainMenu::OnClientLoadedGameDataSet(TerraScape.Networking.NetworkPlayer)' called when server was not active");
                return;
            }

            // A repeated report from the same player id is ignored, so the count cannot exceed the
            // number of distinct players.
            if (!loadedDataSynchedPlayerIds.Contains(player.playerData.playerId))
                loadedDataSynchedPlayerIds.Add(player.playerData.playerId);

            // Every report, new or repeated, rechecks whether all players are synced.
            OnLoadedDataIsSynced();
        }

        public void SelectContinue()
        {
            LoadSave();
        }

        public void SelectAutosave()
        {
            LoadSave(true);
        }

        private void LoadSave(bool autosave = false)
        {
            Action loadScene = () =>
            {
                // continue the last game
                GameManager.TryShowLoadingScreen();
                // The scene loads only in the success callback; a failed load runs the empty
                // failure callback, and no scene is loaded.
                GameData.loadedData.Load((gameData) =>
                {
                    LoadAddressableSceneStatic(Scene.GameScene);
                }, () =>
                {
                }, autosave);
            };

            // Uses the same fade-then-act pattern as the new-game starts.
            if (overlayPanel != null)
                overlayPanel.StartFadeIn(loadScene);
            else
                loadScene();
        }

        public void SelectApply()
        {
            settingsPanel.Apply();
        }

        public void SelectQuit()
        {
            // Positive is the yes button: the no label is passed first, as the negative one.
            yesNoDialog.ShowYesNoDialog(quitHeadingLoca, quitTextLoca, noLoca, yesLoca, (DialogOption option, string inputValue) =>
            {
                // Any option other than Positive leaves the game running.
                if (option == DialogOption.Positive)
                {
                    Application.Quit();
                }
            }, true);
        }
    }
}
