// Stand-in for Mirror's NetworkServer (the library cannot be had here): the one server of this process, its connections
// (the host's own local connection and the clients of the transport's sockets), the objects it spawned and who observes
// them, and their SyncVars kept in step on the clients.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mirror
{
    public static class NetworkServer
    {
        internal static readonly MessageHandlers handlers = new MessageHandlers();
        internal static Action<NetworkConnectionToClient> OnConnectedEvent;
        internal static Action<NetworkConnectionToClient> OnDisconnectedEvent;

        /// <summary>The transport the server listens with.</summary>
        internal static Transport transport;

        internal static int maxConnections;

        /// <summary>The server runs.</summary>
        public static bool active { get; private set; }

        /// <summary>Set while the server changes scenes.</summary>
        public static bool isLoadingScene;

        /// <summary>Every connected client by connection id, the host's own (id 0) included.</summary>
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        /// <summary>Every spawned object by netId.</summary>
        public static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();

        /// <summary>The server's end of the host's own client, in host mode.</summary>
        internal static NetworkConnectionToClient localConnection { get; private set; }

        /// <summary>Starts listening with the transport (which throws the SocketException of a port in use).</summary>
        internal static void Listen(Transport serverTransport, int maxConns)
        {
            handlers.Clear();
            handlers.Register<ReadyMessage>((conn, msg) => SetClientReady((NetworkConnectionToClient)conn));
            handlers.Register<CommandMessage>((conn, msg) => RemoteCalls.OnCommand((NetworkConnectionToClient)conn, msg));
            maxConnections = maxConns;
            transport = serverTransport;
            serverTransport.ServerStart();
            active = true;
        }

        internal static void SetLocalConnection(NetworkConnectionToClient conn)
        {
            if (localConnection != null)
            {
                Debug.LogError("Local connection already exists");
                return;
            }
            localConnection = conn;
        }

        internal static void RemoveLocalConnection()
        {
            if (localConnection == null) return;
            connections.Remove(localConnection.connectionId);
            localConnection = null;
        }

        internal static void OnTransportEvent(int connectionId, TransportEvent kind, byte[] data)
        {
            if (!active) return;
            connections.TryGetValue(connectionId, out NetworkConnectionToClient conn);
            switch (kind)
            {
                case TransportEvent.Connected:
                    if (!OnConnected(new NetworkConnectionToClient(connectionId))) Loopback.ServerDisconnect(connectionId);
                    break;
                case TransportEvent.Data:
                    if (conn != null) OnData(conn, data);
                    break;
                case TransportEvent.Disconnected:
                    if (conn != null) OnTransportDisconnected(conn);
                    break;
            }
        }

        /// <summary>A client connected: it is kept unless the server is full, and OnConnectedEvent runs.</summary>
        internal static bool OnConnected(NetworkConnectionToClient conn)
        {
            if (!active || connections.Count >= maxConnections) return false;
            // A new connection whose id is already in the dictionary replaces the old entry here.
            // Mirror instead refuses a connection id that is already in use and disconnects the
            // new client.
            connections[conn.connectionId] = conn;
            OnConnectedEvent?.Invoke(conn);
            return true;
        }

        internal static void OnData(NetworkConnectionToClient conn, byte[] data)
        {
            if (active && connections.TryGetValue(conn.connectionId, out NetworkConnectionToClient known) && known == conn) handlers.Handle(conn, data);
        }

        /// <summary>A client is gone: it is forgotten, then OnDisconnectedEvent runs (else its objects are destroyed).</summary>
        internal static void OnTransportDisconnected(NetworkConnectionToClient conn)
        {
            if (!connections.TryGetValue(conn.connectionId, out NetworkConnectionToClient known) || known != conn) return;
            connections.Remove(conn.connectionId);
            if (OnDisconnectedEvent != null) OnDisconnectedEvent(conn);
            else DestroyPlayerForConnection(conn);
        }

        public static void SendToAll<T>(T message, int channelId = 0, bool sendToReadyOnly = false) where T : struct, NetworkMessage
        {
            if (!active)
            {
                Debug.LogWarning("Can not send using NetworkServer.SendToAll<T>(T msg) because NetworkServer is not active");
                return;
            }
            NetworkLoop.Run(() =>
            {
                foreach (NetworkConnectionToClient conn in connections.Values.ToList())
                {
                    if (sendToReadyOnly && !conn.isReady) continue;
                    conn.Send(message);
                }
            });
        }

        /// <summary>Marks the client ready and shows it every spawned object, if it has a player already.</summary>
        public static void SetClientReady(NetworkConnectionToClient conn)
        {
            conn.isReady = true;
            if (conn.identity != null) SpawnObserversForConnection(conn);
        }

        /// <summary>Every client stops receiving objects until it is ready again; each is told so.</summary>
        public static void SetAllClientsNotReady()
        {
            NetworkLoop.Run(() =>
            {
                foreach (NetworkConnectionToClient conn in connections.Values.ToList()) SetClientNotReady(conn);
            });
        }

        static void SetClientNotReady(NetworkConnectionToClient conn)
        {
            if (!conn.isReady) return;
            conn.isReady = false;
            RemoveFromObservers(conn);
            conn.Send(new NotReadyMessage());
        }

        static void RemoveFromObservers(NetworkConnectionToClient conn)
        {
            foreach (NetworkIdentity identity in spawned.Values)
                if (identity != null) identity.observers.Remove(conn);
        }

        static void SpawnObserversForConnection(NetworkConnectionToClient conn)
        {
            if (!conn.isReady) return;
            // Every active spawned object is shown to the ready client, with no interest
            // management and no ObjectSpawnStarted or ObjectSpawnFinished messages around the
            // spawns. Mirror sends both messages, and when an interest management component exists
            // it asks that component which objects the client observes.
            foreach (NetworkIdentity identity in spawned.Values.ToList())
                if (identity != null && identity.gameObject.activeSelf) AddObserver(identity, conn);
        }

        static void AddObserver(NetworkIdentity identity, NetworkConnectionToClient conn)
        {
            if (identity.observers.Add(conn)) SendSpawnMessage(identity, conn);
        }

        static void SendSpawnMessage(NetworkIdentity identity, NetworkConnectionToClient conn)
        {
            Transform t = identity.transform;
            conn.Send(new SpawnMessage
            {
                netId = identity.netId,
                isLocalPlayer = conn.identity == identity,
                isOwner = identity.connectionToClient == conn,
                assetId = identity.assetId,
                position = t.localPosition,
                rotation = t.localRotation,
                scale = t.localScale,
                payload = SyncVars.Write(identity)
            });
        }

        /// <summary>
        /// Makes the (already instantiated) object the player of the connection: owned by it, spawned, and shown to
        /// every ready client. For the host's own connection it becomes this process's local player at once.
        /// </summary>
        public static bool AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            if (!player.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogWarning($"AddPlayer: playerGameObject has no NetworkIdentity. Please add a NetworkIdentity to {player}");
                return false;
            }
            if (conn.identity != null)
            {
                Debug.Log("AddPlayer: player object already exists");
                return false;
            }
            NetworkLoop.Run(() =>
            {
                conn.identity = identity;
                identity.connectionToClient = conn;
                if (conn is LocalConnectionToClient && NetworkClient.activeHost)
                {
                    identity.isOwned = true;
                    identity.isLocalPlayer = true;
                    identity.connectionToServer = NetworkClient.connection;
                    NetworkClient.localPlayer = identity;
                    NetworkClient.connection.identity = identity;
                }
                SetClientReady(conn);
                if (identity.netId == 0) SpawnObject(player, conn);
                else SendSpawnMessage(identity, conn);
            });
            return true;
        }

        static void SpawnObject(GameObject obj, NetworkConnection ownerConnection)
        {
            if (!active)
            {
                Debug.LogError($"SpawnObject for {obj}, NetworkServer is not active. Cannot spawn objects without an active server.");
                return;
            }
            if (!obj.TryGetComponent(out NetworkIdentity identity))
            {
                Debug.LogError($"SpawnObject {obj} has no NetworkIdentity. Please add a NetworkIdentity to {obj}");
                return;
            }
            if (identity.netId != 0 && spawned.ContainsKey(identity.netId))
            {
                Debug.LogWarning($"{identity} with netId={identity.netId} was already spawned.");
                return;
            }
            identity.connectionToClient = (NetworkConnectionToClient)ownerConnection;
            if (ownerConnection is LocalConnectionToClient) identity.isOwned = true;
            identity.isClient = NetworkClient.activeHost;
            identity.isServer = true;
            identity.netId = NetworkIdentity.GetNextNetworkId();
            spawned[identity.netId] = identity;
            identity.syncVarBytes = SyncVars.WriteFields(identity);
            identity.OnStartServer();
            foreach (NetworkConnectionToClient conn in connections.Values.ToList())
                if (conn.isReady) AddObserver(identity, conn);
        }

        /// <summary>
        /// Sends each object's SyncVars to its observers when their written bytes changed since the last time; in host mode
        /// the host's client calls their hooks.
        /// </summary>
        internal static void SendChangedSyncVars()
        {
            if (!active) return;
            foreach (NetworkIdentity identity in spawned.Values.ToList())
            {
                if (identity == null || identity.syncVarBytes == null) continue;
                byte[][] before = identity.syncVarBytes, now = SyncVars.WriteFields(identity);
                // A change is found by comparing the written bytes of every SyncVar on each call,
                // and the message then carries all of the object's SyncVars. Mirror sends only the
                // SyncVars its setters marked dirty, per component, at each component's sync
                // interval.
                if (Enumerable.Range(0, now.Length).All(i => before[i].AsSpan().SequenceEqual(now[i]))) continue;
                identity.syncVarBytes = now;
                var message = new EntityStateMessage { netId = identity.netId, payload = SyncVars.Write(identity) };
                foreach (NetworkConnectionToClient conn in identity.observers.ToList())
                    if (conn != localConnection) conn.Send(message);
                if (NetworkClient.activeHost) SyncVars.CallHooks(identity, before, now);
            }
        }

        /// <summary>Removes the connection's player: destroyed, or only unspawned.</summary>
        public static void RemovePlayerForConnection(NetworkConnection conn, bool destroyServerObject)
        {
            if (conn.identity != null)
            {
                NetworkIdentity identity = conn.identity;
                NetworkLoop.Run(() => DestroyObject(identity, destroyServerObject));
                conn.identity = null;
            }
        }

        /// <summary>Unspawns the object and destroys it.</summary>
        internal static void Destroy(GameObject obj)
        {
            if (obj != null && obj.TryGetComponent(out NetworkIdentity identity)) NetworkLoop.Run(() => DestroyObject(identity, true));
        }

        /// <summary>Tells the observers, stops the object on the host's client and on the server, then destroys the
        /// GameObject (or leaves it unspawned).</summary>
        static void DestroyObject(NetworkIdentity identity, bool destroy)
        {
            if (identity.netId == 0 || !spawned.TryGetValue(identity.netId, out NetworkIdentity known) || !ReferenceEquals(known, identity)) return;
            foreach (NetworkConnectionToClient conn in identity.observers.ToList())
                if (conn != localConnection) conn.Send(new ObjectDestroyMessage { netId = identity.netId });
            identity.observers.Clear();
            if (NetworkClient.activeHost && NetworkClient.spawned.Remove(identity.netId)) identity.OnStopClient();
            identity.OnStopServer();
            spawned.Remove(identity.netId);
            if (destroy)
            {
                identity.destroyCalled = true;
                UnityEngine.Object.Destroy(identity.gameObject);
            }
            else
            {
                identity.isServer = false;
                identity.isClient = false;
                identity.netId = 0;
                identity.connectionToClient = null;
            }
        }

        /// <summary>Destroys every object the connection owns, its player included.</summary>
        public static void DestroyPlayerForConnection(NetworkConnectionToClient conn)
        {
            NetworkLoop.Run(() =>
            {
                foreach (NetworkIdentity identity in spawned.Values.ToList())
                    if (identity != null && identity.connectionToClient == conn) DestroyObject(identity, true);
                RemoveFromObservers(conn);
                conn.identity = null;
            });
        }

        /// <summary>Drops every client, stops listening, destroys what was spawned and goes inactive.</summary>
        internal static void Shutdown()
        {
            NetworkLoop.Run(() =>
            {
                foreach (NetworkConnectionToClient conn in connections.Values.ToList()) conn.Disconnect();
                transport?.ServerStop();
                transport = null;
                isLoadingScene = false;
                localConnection = null;
                connections.Clear();
                handlers.Clear();
                foreach (NetworkIdentity identity in spawned.Values.ToList())
                {
                    // Scene objects are destroyed here like any other. Mirror's shutdown resets
                    // and deactivates objects that belong to the scene and destroys only the
                    // spawned prefabs.
                    if (identity != null) DestroyObject(identity, true);
                }
                spawned.Clear();
                active = false;
                NetworkIdentity.ResetStatics();
                OnConnectedEvent = null;
                OnDisconnectedEvent = null;
            });
        }

        internal static void ResetStatics()
        {
            active = false;
            isLoadingScene = false;
            transport = null;
            localConnection = null;
            connections.Clear();
            spawned.Clear();
            handlers.Clear();
            OnConnectedEvent = null;
            OnDisconnectedEvent = null;
            NetworkIdentity.ResetStatics();
        }
    }
}
