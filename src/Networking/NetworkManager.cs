/*
 * Extends Mirror's network manager to track each spawned player in connectedPlayers, choose the
 * active transport, and load scenes through the addressable scene loader. On the server,
 * OnServerAddPlayer creates each player object, numbers its id, wires its events to the manager's
 * Action fields and marks the host's player. Disconnects and removals go through RemovePlayerById,
 * which also passes the turn on through GameNetworking when the removed player held it. Scene
 * changes start in ServerChangeScene or OnClientChangeScene, which store the load handle and set
 * isLoadingScene; LateUpdate polls that handle and calls FinishLoadScene once it is done. The
 * static _networkManager gives other classes the first instance.
 */
using Mirror;
using Mirror.FizzySteam;
using Steamworks;
using System;
using System.Collections.Generic;
using TerraScape.UI;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using TerraScape.Gameplay;
using TerraScape.Configs;
using TerraScape.Utilities;

namespace TerraScape.Networking
{
    public class NetworkManager : Mirror.NetworkManager
    {
        /// <summary>
        /// Both transports are assigned in the inspector, and UseSteamworksTransport picks one of
        /// them.
        /// </summary>
        [SerializeField] private FizzySteamworks steamworksTransport;
        [SerializeField] private Transport defaultTransport;
        public static NetworkManager _networkManager { get; internal set; }
        /// <summary>
        /// A write-only switch that sets both this manager's transport and Mirror's globally active
        /// transport to the chosen one.
        /// </summary>
        public bool UseSteamworksTransport
        {
            set
            {
                if (value)
                {
                    transport = steamworksTransport;
                }
                else
                {
                    transport = defaultTransport;
                }
                Transport.active = transport;
            }
        }

        public NetworkPlayer localPlayer;
        public NetworkPlayer hostPlayer;
        /// <summary>
        /// The server-side list of spawned players in join order. Its indexes are the turn indexes
        /// that GameNetworking uses.
        /// </summary>
        public List<NetworkPlayer> connectedPlayers = new List<NetworkPlayer>();

        public Action<MapSize, MapShape, LandscapeType, string> onGameDataUpdated;
        public Action<global::TerraScape.Gameplay.GameData> onLoadedGameDataSet;
        public Action<NetworkPlayer> onClientLoadedGameDataSet;
        public Action<NetworkPlayer> onLocalPlayerConnected;
        public Action<NetworkPlayer> onPlayerConnected;
        public Action<NetworkPlayer> onServerLocalPlayerStarted;
        public Action<NetworkPlayer> onPlayerStarted;
        public Action<NetworkPlayer> onPlayerStopped;
        public Action<NetworkPlayer> onClientPlayerDisconnected;
        public Action<List<NetworkPlayer>> onPlayerListChanged;
        public Action<NetworkPlayer.NetworkPlayerData> onPlayerDataChanged;
        public Action<NetworkPlayer.NetworkPlayerData> onClientPlayerDataChanged;
        public Action onServerReady;
        /// <summary>
        /// Static handle shared by server and client scene loads. UpdateScene polls it while
        /// isLoadingScene is set.
        /// </summary>
        public static AsyncOperationHandle<SceneInstance> loadingAdressableSceneAsync;

        private bool isLoadingScene;

        public override void Awake()
        {
            // The first instance becomes the static reference, and it is set before base.Awake
            // runs.
            if (_networkManager == null)
            {
                _networkManager = this;
            }
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Clears only these five handlers. The other Action fields keep their subscribers.
            onLocalPlayerConnected = null;
            onPlayerConnected = null;
            onServerLocalPlayerStarted = null;
            onServerReady = null;
            onPlayerDataChanged = null;
        }

        public override void LateUpdate()
        {
            // Replaces the base LateUpdate with a per-frame poll of the addressable scene load.
            UpdateScene();
        }

        private void UpdateScene()
        {
            if (isLoadingScene && loadingAdressableSceneAsync.IsDone)
            {
                try
                {
                    // The finally resets the flag even if FinishLoadScene throws, so a failed
                    // finish is not retried every frame.
                    FinishLoadScene();
                }
                finally
                {
                    isLoadingScene = false;
                }
            }
        }

        public override void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }

            if (NetworkServer.isLoadingScene && newSceneName == networkSceneName)
            {
                Debug.LogError("Scene change is already in progress for " + newSceneName);
                return;
            }

            // Every client is marked not ready before the scene name changes, so the server stops
            // treating them as ready until they load the new scene.
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;

            // Let server prepare for scene change
            OnServerChangeScene(newSceneName);

            // set server flag to stop processing messages while changing scenes
            // it will be re-enabled in FinishLoadScene.
            NetworkServer.isLoadingScene = true;

            // Loads through the addressable loader instead of Mirror's own scene loading, and
            // UpdateScene completes the switch. The SceneMessage below sets customHandling, which
            // sends clients down the custom branch of OnClientChangeScene.
            loadingAdressableSceneAsync = SceneLoader.LoadAddressableSceneStatic(SceneLoader.GetSceneByName(newSceneName));
            isLoadingScene = true;

            // ServerChangeScene can be called when stopping the server
            // when this happens the server is not active so does not need to tell clients about the change
            if (NetworkServer.active)
            {
                // notify all clients about the new scene
                NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName, customHandling = true });
            }

            // Start positions from the old scene are dropped, and the index counts from 0 again.
            startPositionIndex = 0;
            startPositions.Clear();
        }

        public override void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling)
        {
            // Hosts skip this block, because the host's server side already started the load in
            // ServerChangeScene.
            if (!NetworkClient.activeHost)
            {
                if (NetworkClient.isConnected)
                {
                    // customHandling comes from the server's SceneMessage. Here the client loads
                    // the scene itself once the overlay fade-in finishes, or at once when no
                    // overlay panel exists; the loading screen is shown only for the game scene.
                    if (customHandling)
                    {
                        OverlayPanel overlayPanel = FindObjectOfType<OverlayPanel>();
                        Action action = () =>
                        {
                            if (SceneLoader.GetSceneByName(newSceneName) == Utilities.SceneLoader.Scene.GameScene)
                            {
                                GameManager.TryShowLoadingScreen();
                            }
                            loadingAdressableSceneAsync = SceneLoader.LoadAddressableSceneStatic(SceneLoader.GetSceneByName(newSceneName));
                            isLoadingScene = true;
                        };
                        if (overlayPanel != null)
                        {
                            overlayPanel.StartFadeIn(action);
                        }
                        else
                        {
                            action();
                        }
                    }
                    else
                    {
                        // Without custom handling, the client only fades and shows the loading
                        // screen. The base call below still runs in every case.
                        OverlayPanel overlayPanel = FindObjectOfType<OverlayPanel>();
                        if (overlayPanel != null)
                        {
                            overlayPanel.StartFadeIn(null);
                        }
                        if (SceneLoader.GetSceneByName(newSceneName) == Utilities.SceneLoader.Scene.GameScene)
                        {
                            GameManager.TryShowLoadingScreen();
                        }
                    }
                }
            }
            base.OnClientChangeScene(newSceneName, sceneOperation, customHandling);
        }

        public override void OnClientSceneChanged()
        {
            base.OnClientSceneChanged();
        }

        /// <summary>
        /// Returns the first player whose id equals the argument by ordinal string comparison, or
        /// null when none does.
        /// </summary>
        public NetworkPlayer GetPlayerById(string id)
        {
            Debug.LogFormat("NETWORK MANAGER: GetPlayerById {0} (current connected: {1})", id, connectedPlayers.Count);
            foreach (NetworkPlayer player in connectedPlayers)
            {
                if (player.GetPlayerId().Equals(id))
                {
                    Debug.LogFormat("NETWORK MANAGER: player name: {0}", player.playerData.displayName);
                    return player;
                }
            }
            return null;
        }

        public void RemovePlayerById(string id)
        {
            Debug.LogFormat("NETWORK MANAGER: RemovePlayerById {0} (current connected: {1})", id, connectedPlayers.Count);
            // -1 means no player matched. The list is then left unchanged, but it is still
            // reported to listeners and clients below.
            int index = -1;
            for (int i = 0; i < connectedPlayers.Count; i++)
            {
                if (connectedPlayers[i].GetPlayerId().Equals(id))
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                NetworkPlayer networkPlayer = connectedPlayers[index];
                // Removed before unspawning, as unspawning runs OnStopServer, which removes the
                // player by id again.
                connectedPlayers.RemoveAt(index);
                bool playerWasInGame = false;

                Debug.LogFormat("NETWORK MANAGER: remove player name: {0}", networkPlayer.playerData.displayName);
                // Skipped only for a player that is both on the server and local, which is the
                // host's own player; that player stays spawned.
                if (!networkPlayer.isServer || !networkPlayer.isLocalPlayer)
                {
                    // The turn check uses the removed entry's index.
                    if (GameNetworking.networking != null && GameNetworking.networking.currentTurnPlayerIndex == index)
                    {
                        playerWasInGame = true;
                    }

                    try
                    {
                        // If Mirror's per-connection removal throws, the object is destroyed
                        // directly instead.
                        NetworkServer.RemovePlayerForConnection(networkPlayer.connectionToClient, true);
                    }
                    catch (Exception)
                    {
                        Destroy(networkPlayer.gameObject);
                    }
                }
                if (playerWasInGame && connectedPlayers.Count > 0)
                {
                    // After removal the next player slides into the same index. The modulo wraps
                    // to 0 when the last entry was removed; with no player left no turn is given.
                    int newIndex = index % NetworkManager._networkManager.numPlayers;
                    GameNetworking.networking.StartPlayersTurn(newIndex);
                }
            }
            // Runs whether or not a player was removed.
            onPlayerListChanged?.Invoke(connectedPlayers);
            foreach (NetworkPlayer player in connectedPlayers)
            {
                player.RpcUpdatePlayersList(connectedPlayers);
            }
        }

        /// <summary>
        /// Destroys each player object on this side only, without Mirror's per-connection removal.
        /// It then empties the list and notifies listeners once.
        /// </summary>
        public void RemoveAllPlayers()
        {
            Debug.LogFormat("NETWORK MANAGER: RemoveAllPlayers (current connected: {0})", connectedPlayers.Count);
            foreach (NetworkPlayer networkPlayer in connectedPlayers)
            {
                Debug.LogFormat("NETWORK MANAGER: remove player name: {0}", networkPlayer.playerData.displayName);
                Destroy(networkPlayer.gameObject);
            }
            connectedPlayers.Clear();
            onPlayerListChanged?.Invoke(connectedPlayers);
        }

        /// <summary>
        /// Subscribed to every player in OnServerAddPlayer, and forwards that player's data change
        /// to onPlayerDataChanged.
        /// </summary>
        void OnPlayerDataChanged(NetworkPlayer.NetworkPlayerData playerData)
        {
            Debug.LogFormat("NETWORK MANAGER: OnPlayerDataChanged [displayName = {0}, playerName = {1}, playerId = {2}]", playerData.displayName, playerData.playerName, playerData.playerId);
            onPlayerDataChanged?.Invoke(playerData);
        }

        /// <summary>
        /// The client-side counterpart that forwards to onClientPlayerDataChanged.
        /// </summary>
        public void OnClientPlayerDataChanged(NetworkPlayer.NetworkPlayerData playerData)
        {
            Debug.LogFormat("NETWORK MANAGER: OnPlayerDataChanged [displayName = {0}, playerName = {1}, playerId = {2}]", playerData.displayName, playerData.playerName, playerData.playerId);
            onClientPlayerDataChanged?.Invoke(playerData);
        }

        public void Stop()
        {
            Debug.Log("NETWORK MANAGER: Stop");
            // Does nothing while the manager is disabled, or on a server with no connected client.
            // A host stops both sides; a plain client stops only its client.
            if (_networkManager.isActiveAndEnabled)
            {
                if (NetworkServer.active && NetworkClient.isConnected)
                {
                    Debug.Log("NETWORK MANAGER: StopHost");
                    StopHost();
                }
                else if (NetworkClient.isConnected)
                {
                    Debug.Log("NETWORK MANAGER: StopClient");
                    StopClient();
                }
            }
        }

        public override void OnStartHost()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartHost");
            base.OnStartHost();
        }

        public override void OnStartServer()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartServer");
            base.OnStartServer();
        }

        public override void OnServerConnect(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerConnect [connId={0}]", conn.connectionId);
            base.OnServerConnect(conn);
        }

        public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerDisconnect [connId={0}]", conn.connectionId);
            if (conn != null)
            {
                // Finds the player by connection id. The loop breaks right after RemovePlayerById
                // because that call changes connectedPlayers, and continuing the foreach would
                // then throw.
                foreach (NetworkPlayer networkPlayer in connectedPlayers)
                {
                    if (networkPlayer != null && conn != null && networkPlayer.connectionToClient != null && networkPlayer.connectionToClient.connectionId.Equals(conn.connectionId))
                    {
                        Debug.LogFormat("NETWORK MANAGER: remove player name {0}", networkPlayer.playerData.displayName);
                        RemovePlayerById(networkPlayer.GetPlayerId());
                        break;
                    }
                }
                base.OnServerDisconnect(conn);
            }
        }

        public override void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerAddPlayer [connId={0}]", conn.connectionId);

            // Ids come from numPlayers before this player is added, so the first player gets "0",
            // the second "1", and so on.
            string playerId = numPlayers.ToString();

            bool isLocalPlayer = false;
            GameObject newPlayerObject = Instantiate(playerPrefab);

            newPlayerObject.name = $"{playerPrefab.name} [connId={conn.connectionId}], playerId={playerId}";
            NetworkServer.AddPlayerForConnection(conn, newPlayerObject);

            NetworkPlayer script = newPlayerObject.GetComponent<NetworkPlayer>();
            connectedPlayers.Add(script);
            script.onPlayerDataChanged += OnPlayerDataChanged;
            script.onClientStopped += OnClientStopped;
            // Each -= before += keeps one subscription per delegate. Because Action values are
            // combined by value, these lines capture the manager's handlers as they are now.
            // Handlers added later to onPlayerStarted, onPlayerListChanged or
            // onServerLocalPlayerStarted do not reach this player.
            script.onClientStarted -= onPlayerStarted;
            script.onClientStarted += onPlayerStarted;
            script.onPlayerListChanged -= onPlayerListChanged;
            script.onPlayerListChanged += onPlayerListChanged;
            // On the server, only the host's own player is local. It becomes localPlayer, is
            // marked as host and gets the first turn.
            if (script.isLocalPlayer)
            {
                _networkManager.localPlayer = script;
                isLocalPlayer = true;
                script.onLocalPlayerStarted -= onServerLocalPlayerStarted;
                script.onLocalPlayerStarted += onServerLocalPlayerStarted;
                onLocalPlayerConnected?.Invoke(script);
            }

            script.playerData.playerId = playerId;
            script.playerData.isHost = isLocalPlayer;
            script.hasTurn = isLocalPlayer;

            // Pushes the new id and host flag through the player's own data-change method.
            script.OnPlayerDataChanged(script.playerData);

            if (Terrascape.Steamworks.SteamManager.Initialized && Terrascape.Steamworks.SteamManager.IsSteamProject)
            {
                try
                {
                    // After AddPlayerForConnection, numPlayers - 1 equals this player's id, so the
                    // lobby member at that index is taken as this player. Any exception is caught
                    // and ignored, so the events below still fire.
                    CSteamID playerID = SteamMatchmaking.GetLobbyMemberByIndex(Terrascape.Steamworks.SteamLobby.steamLobbyId, numPlayers - 1);
                    script.SetPlayerSteamId(playerID.m_SteamID);
                }
                catch (Exception)
                {

                }
            }

            onPlayerConnected?.Invoke(script);
            onPlayerListChanged?.Invoke(connectedPlayers);
        }

        public override void OnServerReady(NetworkConnectionToClient conn)
        {
            Debug.LogFormat("NETWORK MANAGER: OnServerReady [connId={0}]", conn.connectionId);
            base.OnServerReady(conn);
            // Raised only after Mirror has marked the connection ready.
            onServerReady?.Invoke();
        }

        public override void OnStopHost()
        {
            // Sends every remote player back to the main menu. base.OnStopHost is not called.
            foreach (NetworkPlayer player in connectedPlayers)
            {
                if (!player.isLocalPlayer)
                {
                    player.RpcLoadScene(SceneLoader.Scene.MainMenuScene);
                }
            }
        }

        public override void OnStartClient()
        {
            Debug.LogFormat("NETWORK MANAGER: OnStartClient");
            base.OnStartClient();
        }

        public override void OnClientConnect()
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientConnect");
            base.OnClientConnect();
        }

        public override void OnClientDisconnect()
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientDisconnect");
            // A remote client that was still connected goes to the main menu on disconnect. Hosts
            // skip this.
            if (!NetworkClient.activeHost && NetworkClient.isConnected)
            {
                GameManager.OpenMainMenu();
            }
            base.OnClientDisconnect();
        }

        public void OnClientStopped(NetworkPlayer player)
        {
            Debug.LogFormat("NETWORK MANAGER: OnClientStopped [displayName = {0}, playerId = {1}]", player.playerData.displayName, player.playerData.playerId);
            onPlayerStopped?.Invoke(player);
        }
    }
}
