// Stand-in for Mirror's NetworkClient (the library cannot be had here): the client of the player whose machine is at work
// (StandIn.Player). Each player of this process has a client of its own; the first client started is the one whose
// scenes and objects are this process's: objects are started (OnStartClient, OnStartLocalPlayer) only for it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkClient
    {
        static readonly Dictionary<int, InProcessClient> clients = new Dictionary<int, InProcessClient>();

        /// <summary>The client of the player at work (the host's client in host mode).</summary>
        internal static InProcessClient current
        {
            get => clients.TryGetValue(StandIn.Player, out InProcessClient client) ? client : null;
            set
            {
                if (value != null) clients[StandIn.Player] = value;
                else clients.Remove(StandIn.Player);
            }
        }

        /// <summary>Connecting or connected.</summary>
        public static bool active => current != null && current.active;

        /// <summary>The client of a host: server and client in this process, joined by the local connection.</summary>
        public static bool activeHost => current != null && current.isHost;

        public static bool isConnected => current != null && current.isConnected;

        /// <summary>Whether the client receives spawned objects; the game sets it too.</summary>
        public static bool ready
        {
            get => current != null && current.ready;
            set { if (current != null) current.ready = value; }
        }

        public static bool isLoadingScene;

        public static NetworkConnection connection => current?.connection;

        /// <summary>The player object of this client.</summary>
        public static NetworkIdentity localPlayer
        {
            get => current?.localPlayer;
            internal set { if (current != null) current.localPlayer = value; }
        }

        public static bool Ready()
        {
            if (current == null || current.connection == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            return current.Ready();
        }

        public static bool AddPlayer()
        {
            if (current == null || current.connection == null)
            {
                Debug.LogError("AddPlayer requires a valid NetworkClient.connection.");
                return false;
            }
            return current.AddPlayer();
        }

        internal static void ResetStatics()
        {
            clients.Clear();
            InProcessClient.primary = null;
            isLoadingScene = false;
        }
    }

    internal enum ConnectState { None, Connecting, Connected, Disconnecting, Disconnected }

    /// <summary>One client of this process and its connection to this process's server.</summary>
    internal sealed class InProcessClient
    {
        /// <summary>The first client started while none was running: its scenes and objects are this process's.</summary>
        internal static InProcessClient primary;

        /// <summary>The player whose client this is.</summary>
        internal readonly int player = StandIn.Player;
        internal ConnectState state;
        internal NetworkConnectionToServer connection;
        internal bool ready;
        internal NetworkIdentity localPlayer;
        internal readonly MessageHandlers handlers = new MessageHandlers();
        internal Action onConnected;
        internal Action onDisconnected;
        bool disconnectNotified;

        /// <summary>Objects whose client side this client started, by netId.</summary>
        readonly Dictionary<uint, NetworkIdentity> started = new Dictionary<uint, NetworkIdentity>();

        internal InProcessClient()
        {
            if (primary == null || !primary.active) primary = this;
            handlers.Register<SpawnMessage>((conn, msg) => OnSpawn(msg));
            handlers.Register<ObjectDestroyMessage>((conn, msg) => OnObjectDestroy(msg));
        }

        internal bool active => state == ConnectState.Connecting || state == ConnectState.Connected;
        internal bool isConnected => state == ConnectState.Connected;
        internal bool isHost => connection is LocalConnectionToServer;
        internal bool isPrimary => primary == this;

        /// <summary>Joins the server of this process through the local connection; the connected event follows.</summary>
        internal void ConnectHost()
        {
            var toServer = new LocalConnectionToServer();
            var toClient = new LocalConnectionToClient();
            toServer.serverSide = toClient;
            toClient.client = this;
            connection = toServer;
            state = ConnectState.Connected;
            NetworkServer.SetLocalConnection(toClient);
        }

        /// <summary>Connects to the server listening in this process under the key (null: none); the connected or
        /// disconnected event follows.</summary>
        internal void Connect(string key)
        {
            state = ConnectState.Connecting;
            NetworkLoop.Post(player, () =>
            {
                if (state != ConnectState.Connecting) return;
                if (!InProcessTransport.IsListening(key))
                {
                    TransportDisconnected();
                    return;
                }
                NetworkConnectionToClient serverSide = NetworkServer.NewConnection();
                var toServer = new NetworkConnectionToServer { serverSide = serverSide };
                serverSide.client = this;
                connection = toServer;
                bool accepted = false;
                StandIn.AsPlayer(NetworkServer.player, () => accepted = NetworkServer.OnConnected(serverSide));
                if (!accepted)
                {
                    serverSide.client = null;
                    TransportDisconnected();
                    return;
                }
                state = ConnectState.Connected;
                onConnected?.Invoke();
            });
        }

        internal void InvokeConnected()
        {
            if (state == ConnectState.Connected) onConnected?.Invoke();
        }

        internal void OnData(byte[] data)
        {
            if (state != ConnectState.Connected) return;
            handlers.Handle(connection, data);
        }

        internal bool Ready()
        {
            if (ready)
            {
                Debug.LogError("NetworkClient is already ready. It shouldn't be called twice.");
                return false;
            }
            ready = true;
            connection.isReady = true;
            connection.Send(new ReadyMessage());
            return true;
        }

        internal bool AddPlayer()
        {
            if (!ready)
            {
                Debug.LogError("AddPlayer requires a ready NetworkClient.");
                return false;
            }
            if (connection.identity != null)
            {
                Debug.LogError("NetworkClient.AddPlayer: a PlayerController was already added. Did you call AddPlayer twice?");
                return false;
            }
            connection.Send(new AddPlayerMessage());
            return true;
        }

        /// <summary>The object is this client's player, its local player.</summary>
        internal void AddLocalPlayer(NetworkIdentity identity)
        {
            localPlayer = identity;
            if (connection != null) connection.identity = identity;
            identity.owner = this;
            if (isPrimary) identity.connectionToServer = connection;
        }

        void OnSpawn(SpawnMessage message)
        {
            NetworkIdentity identity = NetworkIdentity.FindSpawned(message.netId);
            if (identity == null) return;
            if (message.isLocalPlayer) AddLocalPlayer(identity);
            if (!isPrimary) return;
            identity.isOwned = message.isOwner;
            identity.isClient = true;
            started[message.netId] = identity;
            identity.OnStartClient();
            if (identity.isLocalPlayer) identity.OnStartLocalPlayer();
        }

        void OnObjectDestroy(ObjectDestroyMessage message)
        {
            if (started.TryGetValue(message.netId, out NetworkIdentity identity)) StopObject(identity);
        }

        /// <summary>Stops the client side of an object this client started.</summary>
        internal void StopObject(NetworkIdentity identity)
        {
            if (!started.Remove(identity.netId)) return;
            if (identity != null) identity.OnStopClient();
        }

        /// <summary>The client leaves: the server learns of it, then this client's disconnected event runs.</summary>
        internal void Disconnect()
        {
            if (!active) return;
            state = ConnectState.Disconnecting;
            ready = false;
            connection?.Disconnect();
            TransportDisconnected();
        }

        /// <summary>The connection is gone (refused, dropped or left): the disconnected event runs while the state is
        /// still what it was, then the client shuts down.</summary>
        internal void TransportDisconnected()
        {
            if (state == ConnectState.None || state == ConnectState.Disconnected || disconnectNotified) return;
            disconnectNotified = true;
            try
            {
                onDisconnected?.Invoke();
            }
            finally
            {
                Shutdown();
            }
        }

        /// <summary>Stops the objects this client started and forgets its connection.</summary>
        void Shutdown()
        {
            state = ConnectState.Disconnected;
            ready = false;
            foreach (NetworkIdentity identity in started.Values.ToList())
                if (identity != null) identity.OnStopClient();
            started.Clear();
            localPlayer = null;
            if (connection != null) connection.identity = null;
            connection = null;
            if (isPrimary) NetworkClient.isLoadingScene = false;
            StandIn.AsPlayer(player, () =>
            {
                if (NetworkClient.current == this) NetworkClient.current = null;
            });
        }
    }
}
