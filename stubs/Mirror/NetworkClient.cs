// Stand-in for Mirror's NetworkClient (the library cannot be had here): the one client of this process, its connection
// to a server (the host's own through the local connection, else through the transport's sockets), the objects the
// server spawned for it and the prefabs it makes its copies from.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    internal enum ConnectState { None, Connecting, Connected, Disconnecting, Disconnected }

    public static class NetworkClient
    {
        internal static ConnectState state;
        internal static readonly MessageHandlers handlers = new MessageHandlers();
        internal static Action onConnected;
        internal static Action onDisconnected;

        /// <summary>The prefabs a spawned object can be made from, by asset id.</summary>
        static readonly Dictionary<uint, GameObject> prefabs = new Dictionary<uint, GameObject>();

        /// <summary>Connecting or connected.</summary>
        public static bool active => state == ConnectState.Connecting || state == ConnectState.Connected;

        /// <summary>The client of a host: server and client in this process, joined by the local connection.</summary>
        public static bool activeHost => connection is LocalConnectionToServer;

        public static bool isConnected => state == ConnectState.Connected;

        /// <summary>Whether the client takes part in the game; the game sets it too. Whether the server was told so is the
        /// connection's isReady.</summary>
        public static bool ready;

        public static bool isLoadingScene;

        public static NetworkConnection connection { get; internal set; }

        /// <summary>The player object of this client.</summary>
        public static NetworkIdentity localPlayer { get; internal set; }

        /// <summary>The objects the server spawned for this client, by netId.</summary>
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>A stable id made from the prefab's name, so every process registers the same ids.</summary>
        internal static uint AssetIdOf(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return hash;
            }
        }

        /// <summary>Registers the prefab under the asset id of its name.</summary>
        internal static void RegisterPrefab(GameObject prefab)
        {
            if (!prefab.TryGetComponent(out NetworkIdentity identity)) return;
            identity.assetId = AssetIdOf(prefab.name);
            prefabs[identity.assetId] = prefab;
        }

        static void RegisterHandlers()
        {
            handlers.Clear();
            handlers.Register<SpawnMessage>((conn, msg) => OnSpawn(msg));
            handlers.Register<ObjectDestroyMessage>((conn, msg) => OnObjectDestroy(msg));
            handlers.Register<EntityStateMessage>((conn, msg) => OnEntityState(msg));
            handlers.Register<RpcMessage>((conn, msg) => RemoteCalls.OnRpc(msg));
            handlers.Register<NotReadyMessage>((conn, msg) =>
            {
                ready = false;
                connection.isReady = false;
            });
        }

        /// <summary>Joins the server of this process through the local connection.</summary>
        internal static void ConnectHost()
        {
            RegisterHandlers();
            connection = new LocalConnectionToServer();
            state = ConnectState.Connected;
            NetworkServer.SetLocalConnection(new LocalConnectionToClient());
        }

        /// <summary>Connects to the port of this machine (-1: none); the connected or disconnected event follows at the
        /// start of a frame.</summary>
        internal static void Connect(int port)
        {
            RegisterHandlers();
            connection = new NetworkConnectionToServer();
            state = ConnectState.Connecting;
            Loopback.Connect(port);
        }

        internal static void InvokeConnected()
        {
            if (state == ConnectState.Connected) onConnected?.Invoke();
        }

        internal static void OnTransportEvent(TransportEvent kind, byte[] data)
        {
            switch (kind)
            {
                case TransportEvent.Connected:
                    if (state != ConnectState.Connecting) return;
                    state = ConnectState.Connected;
                    onConnected?.Invoke();
                    break;
                case TransportEvent.Data: OnData(data); break;
                case TransportEvent.Disconnected: TransportDisconnected(); break;
            }
        }

        internal static void OnData(byte[] data)
        {
            if (state == ConnectState.Connected) handlers.Handle(connection, data);
        }

        public static bool Ready()
        {
            if (connection == null)
            {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            if (connection.isReady)
            {
                Debug.LogError("NetworkClient is already ready. It shouldn't be called twice.");
                return false;
            }
            ready = true;
            connection.isReady = true;
            connection.Send(new ReadyMessage());
            return true;
        }

        public static bool AddPlayer()
        {
            if (connection == null)
            {
                Debug.LogError("AddPlayer requires a valid NetworkClient.connection.");
                return false;
            }
            if (!connection.isReady)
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

        /// <summary>
        /// An object of the server for this client: in host mode the server's own object, else a copy made from its prefab
        /// (or the copy made before); then its SyncVars, and it is started (OnStartClient, OnStartLocalPlayer).
        /// </summary>
        static void OnSpawn(SpawnMessage message)
        {
            NetworkIdentity identity;
            if (activeHost) identity = NetworkIdentity.FindSpawned(message.netId);
            else if (!spawned.TryGetValue(message.netId, out identity) || identity == null)
            {
                if (!prefabs.TryGetValue(message.assetId, out GameObject prefab))
                {
                    Debug.LogError($"Failed to spawn server object, did you forget to add it to the NetworkManager? assetId={message.assetId} netId={message.netId}");
                    return;
                }
                identity = UnityEngine.Object.Instantiate(prefab, message.position, message.rotation).GetComponent<NetworkIdentity>();
                identity.transform.localScale = message.scale;
                identity.netId = message.netId;
            }
            if (identity == null) return;
            spawned[message.netId] = identity;
            identity.isOwned = message.isOwner;
            identity.isClient = true;
            if (message.isLocalPlayer)
            {
                localPlayer = identity;
                identity.isLocalPlayer = true;
                identity.connectionToServer = connection;
                connection.identity = identity;
            }
            if (!activeHost) SyncVars.Read(identity, message.payload);
            identity.OnStartClient();
            if (identity.isLocalPlayer) identity.OnStartLocalPlayer();
        }

        static void OnEntityState(EntityStateMessage message)
        {
            if (spawned.TryGetValue(message.netId, out NetworkIdentity identity) && identity != null) SyncVars.Read(identity, message.payload);
        }

        static void OnObjectDestroy(ObjectDestroyMessage message)
        {
            if (!spawned.TryGetValue(message.netId, out NetworkIdentity identity)) return;
            spawned.Remove(message.netId);
            if (identity == null) return;
            identity.OnStopClient();
            if (localPlayer == identity) localPlayer = null;
            if (!activeHost) UnityEngine.Object.Destroy(identity.gameObject);
        }

        /// <summary>The client leaves: the server learns of it, then the disconnected event runs.</summary>
        internal static void Disconnect()
        {
            if (!active) return;
            state = ConnectState.Disconnecting;
            ready = false;
            connection?.Disconnect();
            TransportDisconnected();
        }

        /// <summary>The connection is gone (refused, dropped or left): the disconnected event runs while the state is
        /// still what it was, then the client shuts down.</summary>
        internal static void TransportDisconnected()
        {
            if (state == ConnectState.None || state == ConnectState.Disconnected) return;
            try
            {
                onDisconnected?.Invoke();
            }
            finally
            {
                Shutdown();
            }
        }

        /// <summary>Stops the objects of this client (a client's own copies are destroyed) and forgets its connection.</summary>
        static void Shutdown()
        {
            bool host = activeHost;
            state = ConnectState.Disconnected;
            ready = false;
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity == null) continue;
                identity.OnStopClient();
                if (!host) UnityEngine.Object.Destroy(identity.gameObject);
            }
            spawned.Clear();
            localPlayer = null;
            if (connection != null) connection.identity = null;
            connection = null;
            isLoadingScene = false;
            handlers.Clear();
        }

        internal static void ResetStatics()
        {
            state = ConnectState.None;
            ready = false;
            isLoadingScene = false;
            connection = null;
            localPlayer = null;
            spawned.Clear();
            prefabs.Clear();
            handlers.Clear();
            onConnected = null;
            onDisconnected = null;
        }
    }
}
