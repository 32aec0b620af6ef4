// Stand-in for Mirror's NetworkManager (the library cannot be had here): starts and stops the server and the client of
// this process and calls the virtual callbacks in Mirror's order. Host mode runs server and client here, joined by the
// local connection; a client joins a server through the transport's sockets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    public enum NetworkManagerMode { Offline, ServerOnly, ClientOnly, Host }

    public class NetworkManager : MonoBehaviour
    {
        /// <summary>The manager survives scene loads; a second one that wants the same is destroyed.</summary>
        public bool dontDestroyOnLoad = true;

        public Transport transport;

        /// <summary>The address a client connects to (StartClient without a URI).</summary>
        public string networkAddress = "localhost";

        public int maxConnections = 100;

        public GameObject playerPrefab;

        /// <summary>A connecting client asks the server for its player.</summary>
        public bool autoCreatePlayer = true;

        public static NetworkManager singleton { get; internal set; }

        /// <summary>The scene the server is in (or changing to).</summary>
        public static string networkSceneName { get; protected set; } = "";

        public static int startPositionIndex;
        public static List<Transform> startPositions = new List<Transform>();

        [field: NonSerialized] public NetworkManagerMode mode { get; private set; }

        [NonSerialized] bool serverStarted;
        [NonSerialized] bool clientLoadedScene;
        [NonSerialized] SceneOperation clientSceneOperation;
        [NonSerialized] AsyncOperation loadingSceneAsync;

        /// <summary>This manager's server or client is running.</summary>
        public bool isNetworkActive => (serverStarted && NetworkServer.active) || NetworkClient.active;

        /// <summary>The connections that have a player.</summary>
        public int numPlayers => NetworkServer.connections.Count(kv => kv.Value.identity != null);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            NetworkLoop.Reset();
            NetworkServer.ResetStatics();
            NetworkClient.ResetStatics();
            Loopback.Reset();
            Engine.FrameStarting -= NetworkLoop.EarlyUpdate;
            Engine.FrameStarting += NetworkLoop.EarlyUpdate;
            Engine.FrameEnded -= NetworkLoop.LateUpdate;
            Engine.FrameEnded += NetworkLoop.LateUpdate;
            singleton = null;
            networkSceneName = "";
            startPositionIndex = 0;
            startPositions.Clear();
            Transport.active = null;
        }

        public virtual void Awake()
        {
            InitializeSingleton();
        }

        bool InitializeSingleton()
        {
            if (singleton != null && singleton == this) return true;
            if (dontDestroyOnLoad)
            {
                if (singleton != null)
                {
                    Debug.LogWarning("Multiple NetworkManagers detected in the scene. Only one NetworkManager can exist at a time. The duplicate NetworkManager will be destroyed.");
                    Destroy(gameObject);
                    return false;
                }
                singleton = this;
                transform.SetParent(null);
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                singleton = this;
            }
            Transport.active = transport;
            return true;
        }

        public virtual void OnDestroy() { }

        /// <summary>Finishes a scene change started by ServerChangeScene once its load is done.</summary>
        public virtual void LateUpdate()
        {
            if (loadingSceneAsync != null && loadingSceneAsync.isDone)
            {
                try
                {
                    FinishLoadScene();
                }
                finally
                {
                    loadingSceneAsync = null;
                }
            }
        }

        /// <summary>Quitting stops the client, then the server.</summary>
        public virtual void OnApplicationQuit()
        {
            if (NetworkClient.isConnected) StopClient();
            if (serverStarted && NetworkServer.active) StopServer();
        }

        Transport FindTransport()
        {
            if (transport == null && TryGetComponent(out Transport found))
            {
                Debug.LogWarning($"No Transport assigned to Network Manager - Using {found} found on same object.");
                transport = found;
            }
            if (transport == null) throw new InvalidOperationException("No Transport on Network Manager...add one in the Inspector.");
            Transport.active = transport;
            return transport;
        }

        // ---------------------------------------------------------------- starting and stopping

        /// <summary>
        /// Server and client in this process: the server listens, OnStartServer, the local connection joins
        /// (OnServerConnect), OnStartClient, OnStartHost; then the client connects (OnClientConnect: ready and
        /// AddPlayer, so OnServerReady and OnServerAddPlayer run), and the player is started on the client
        /// (OnStartClient, OnStartLocalPlayer). A transport whose address is taken throws its SocketException.
        /// </summary>
        public void StartHost()
        {
            if (NetworkServer.active || NetworkClient.active)
            {
                Debug.LogWarning("Server or Client already started.");
                return;
            }
            NetworkLoop.Run(() =>
            {
                mode = NetworkManagerMode.Host;
                SetupServer();
                OnStartServer();
                RegisterPrefabs();
                NetworkClient.ConnectHost();
                RegisterClientMessages();
                networkAddress = "localhost";
                NetworkServer.OnConnected(NetworkServer.localConnection);
                NetworkLoop.Post(NetworkClient.InvokeConnected);
                OnStartClient();
                OnStartHost();
            });
        }

        void SetupServer()
        {
            Transport serverTransport = FindTransport();
            RegisterServerMessages();
            NetworkServer.Listen(serverTransport, maxConnections);
            RegisterServerHandlers();
            serverStarted = true;
        }

        void RegisterServerMessages()
        {
            NetworkServer.OnConnectedEvent = OnServerConnectInternal;
            NetworkServer.OnDisconnectedEvent = OnServerDisconnect;
        }

        void RegisterServerHandlers()
        {
            NetworkServer.handlers.Register<AddPlayerMessage>((conn, msg) => OnServerAddPlayerInternal((NetworkConnectionToClient)conn));
            NetworkServer.handlers.Register<ReadyMessage>((conn, msg) => OnServerReady((NetworkConnectionToClient)conn));
        }

        void RegisterClientMessages()
        {
            NetworkClient.onConnected = OnClientConnectInternal;
            NetworkClient.onDisconnected = OnClientDisconnectInternal;
            NetworkClient.handlers.Register<SceneMessage>((conn, msg) => OnClientSceneInternal(msg));
        }

        /// <summary>The prefabs a client makes the server's objects from: the player prefab.</summary>
        void RegisterPrefabs()
        {
            if (playerPrefab != null) NetworkClient.RegisterPrefab(playerPrefab);
        }

        /// <summary>Connects to networkAddress through the transport; a server there accepts (OnClientConnect), else the
        /// client is told it was disconnected (OnClientDisconnect).</summary>
        public void StartClient()
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            NetworkLoop.Run(() =>
            {
                mode = NetworkManagerMode.ClientOnly;
                BeginClient(FindTransport().ClientPort(networkAddress));
            });
        }

        /// <summary>As StartClient, to the address of the URI (its scheme must be the transport's).</summary>
        public void StartClient(Uri uri)
        {
            if (NetworkClient.active)
            {
                Debug.LogWarning("Client already started.");
                return;
            }
            NetworkLoop.Run(() =>
            {
                mode = NetworkManagerMode.ClientOnly;
                int port = FindTransport().ClientPort(uri);
                networkAddress = uri.Host;
                BeginClient(port);
            });
        }

        void BeginClient(int port)
        {
            RegisterPrefabs();
            NetworkClient.Connect(port);
            RegisterClientMessages();
            OnStartClient();
        }

        /// <summary>Stops the client, then the server (OnStopHost first).</summary>
        public void StopHost()
        {
            NetworkLoop.Run(() =>
            {
                OnStopHost();
                StopClient();
                StopServer();
            });
        }

        /// <summary>The client leaves: in host mode the server first learns that its local client is gone.</summary>
        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkLoop.Run(() =>
            {
                if (mode == NetworkManagerMode.Host && NetworkServer.localConnection != null) OnServerDisconnect(NetworkServer.localConnection);
                NetworkClient.Disconnect();
            });
        }

        /// <summary>OnStopServer, then every client is dropped and every spawned object destroyed.</summary>
        public void StopServer()
        {
            if (!serverStarted || !NetworkServer.active) return;
            NetworkLoop.Run(() =>
            {
                OnStopServer();
                NetworkServer.Shutdown();
                serverStarted = false;
                mode = NetworkManagerMode.Offline;
                startPositionIndex = 0;
                networkSceneName = "";
            });
        }

        // ---------------------------------------------------------------- server side

        void OnServerConnectInternal(NetworkConnectionToClient conn)
        {
            if (!string.IsNullOrEmpty(networkSceneName)) conn.Send(new SceneMessage { sceneName = networkSceneName });
            OnServerConnect(conn);
        }

        void OnServerAddPlayerInternal(NetworkConnectionToClient conn)
        {
            if (autoCreatePlayer && playerPrefab == null)
            {
                Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object.");
                return;
            }
            if (autoCreatePlayer && !playerPrefab.TryGetComponent(out NetworkIdentity _))
            {
                Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab.");
                return;
            }
            if (conn.identity != null)
            {
                Debug.LogError("There is already a player for this connection.");
                return;
            }
            OnServerAddPlayer(conn);
        }

        public virtual void OnStartServer() { }

        public virtual void OnStopServer() { }

        public virtual void OnStartHost() { }

        public virtual void OnStopHost() { }

        public virtual void OnServerConnect(NetworkConnectionToClient conn) { }

        /// <summary>Destroys the client's player and what else it owns.</summary>
        public virtual void OnServerDisconnect(NetworkConnectionToClient conn)
        {
            NetworkServer.DestroyPlayerForConnection(conn);
        }

        /// <summary>Marks the client ready, so it receives the spawned objects.</summary>
        public virtual void OnServerReady(NetworkConnectionToClient conn)
        {
            NetworkServer.SetClientReady(conn);
        }

        /// <summary>Instantiates the player prefab (at the next start position, if any) as the connection's player.</summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            Transform start = startPositions.Count > 0 ? startPositions[startPositionIndex++ % startPositions.Count] : null;
            GameObject player = start != null
                ? Instantiate(playerPrefab, start.position, start.rotation)
                : Instantiate(playerPrefab);
            player.name = $"{playerPrefab.name} [connId={conn.connectionId}]";
            NetworkServer.AddPlayerForConnection(conn, player);
        }

        // ---------------------------------------------------------------- client side

        void OnClientConnectInternal()
        {
            clientLoadedScene = false;
            OnClientConnect();
        }

        void OnClientDisconnectInternal()
        {
            if (mode == NetworkManagerMode.ServerOnly || mode == NetworkManagerMode.Offline) return;
            OnClientDisconnect();
            OnStopClient();
            mode = mode == NetworkManagerMode.Host ? NetworkManagerMode.ServerOnly : NetworkManagerMode.Offline;
            if (mode == NetworkManagerMode.Offline && !NetworkServer.active) networkSceneName = "";
        }

        public virtual void OnStartClient() { }

        public virtual void OnStopClient() { }

        /// <summary>Makes the client ready and asks the server for its player.</summary>
        public virtual void OnClientConnect()
        {
            if (clientLoadedScene) return;
            if (!NetworkClient.connection.isReady) NetworkClient.Ready();
            if (autoCreatePlayer) NetworkClient.AddPlayer();
        }

        /// <summary>Stops the client.</summary>
        public virtual void OnClientDisconnect()
        {
            if (mode == NetworkManagerMode.Offline) return;
            StopClient();
        }

        // ---------------------------------------------------------------- scenes

        /// <summary>
        /// Clients are made not ready, OnServerChangeScene runs, the scene is loaded and every client is told to
        /// change to it; LateUpdate finishes the change (FinishLoadScene) when the load is done.
        /// </summary>
        public virtual void ServerChangeScene(string newSceneName)
        {
            if (string.IsNullOrWhiteSpace(newSceneName))
            {
                Debug.LogError("ServerChangeScene empty scene name");
                return;
            }
            if (NetworkServer.isLoadingScene && newSceneName == networkSceneName)
            {
                Debug.LogError($"Scene change is already in progress for {newSceneName}");
                return;
            }
            NetworkServer.SetAllClientsNotReady();
            networkSceneName = newSceneName;
            OnServerChangeScene(newSceneName);
            NetworkServer.isLoadingScene = true;
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
            if (NetworkServer.active) NetworkServer.SendToAll(new SceneMessage { sceneName = newSceneName });
            startPositionIndex = 0;
            startPositions.Clear();
        }

        public virtual void OnServerChangeScene(string newSceneName) { }

        public virtual void OnServerSceneChanged(string sceneName) { }

        public virtual void OnClientChangeScene(string newSceneName, SceneOperation sceneOperation, bool customHandling) { }

        /// <summary>Tells the server again that the client is ready (whatever the game set NetworkClient.ready to) and,
        /// after a normal scene change, asks for a player if it has none.</summary>
        public virtual void OnClientSceneChanged()
        {
            if (!NetworkClient.connection.isReady) NetworkClient.Ready();
            if (clientSceneOperation == SceneOperation.Normal && autoCreatePlayer && NetworkClient.localPlayer == null) NetworkClient.AddPlayer();
        }

        void OnClientSceneInternal(SceneMessage message)
        {
            if (NetworkClient.isConnected) ClientChangeScene(message.sceneName, message.sceneOperation, message.customHandling);
        }

        /// <summary>
        /// OnClientChangeScene runs; then a client of another process loads the scene itself, unless the game handles
        /// the load (customHandling). A host's server already loads it.
        /// </summary>
        protected void ClientChangeScene(string newSceneName, SceneOperation sceneOperation = SceneOperation.Normal, bool customHandling = false)
        {
            if (string.IsNullOrWhiteSpace(newSceneName))
            {
                Debug.LogError("ClientChangeScene empty scene name");
                return;
            }
            clientSceneOperation = sceneOperation;
            NetworkClient.isLoadingScene = true;
            OnClientChangeScene(newSceneName, sceneOperation, customHandling);
            if (NetworkServer.active || customHandling) return;
            loadingSceneAsync = SceneManager.LoadSceneAsync(newSceneName);
        }

        /// <summary>The scene change is done: OnServerSceneChanged on a server, then OnClientSceneChanged on a
        /// connected client.</summary>
        protected void FinishLoadScene()
        {
            NetworkServer.isLoadingScene = false;
            NetworkClient.isLoadingScene = false;
            NetworkLoop.Run(() =>
            {
                if (mode == NetworkManagerMode.Host || mode == NetworkManagerMode.ServerOnly) OnServerSceneChanged(networkSceneName);
                if ((mode == NetworkManagerMode.Host || mode == NetworkManagerMode.ClientOnly) && NetworkClient.isConnected) OnClientSceneChanged();
            });
        }
    }
}
