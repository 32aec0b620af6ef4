// Stand-in for Mirror's NetworkIdentity (the library cannot be had here): the network id, asset id and roles of an object
// and the start/stop callbacks of its NetworkBehaviours. In host mode server and client share the object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public sealed class NetworkIdentity : MonoBehaviour
    {
        static uint nextNetworkId = 1;

        [NonSerialized] NetworkBehaviour[] behaviours;
        [NonSerialized] internal readonly HashSet<NetworkConnectionToClient> observers = new HashSet<NetworkConnectionToClient>();
        [NonSerialized] internal bool destroyCalled;
        [NonSerialized] bool clientStarted;
        [NonSerialized] bool localPlayerStarted;

        /// <summary>The id of the prefab the object was made from (see NetworkClient.RegisterPrefab); a client makes its
        /// copy of a spawned object from the prefab with that id.</summary>
        public uint assetId;

        /// <summary>The SyncVar bytes the server last sent, by behaviour and field (NetworkServer.SendChangedSyncVars).</summary>
        [NonSerialized] internal byte[][] syncVarBytes;

        /// <summary>The id the server gave the object when it spawned it; 0 before that.</summary>
        [field: NonSerialized] public uint netId { get; internal set; }

        /// <summary>Spawned by the active server.</summary>
        [field: NonSerialized] public bool isServer { get; internal set; }

        /// <summary>Started on this process's client.</summary>
        [field: NonSerialized] public bool isClient { get; internal set; }

        /// <summary>The player object of this process's client. Kept once set, as Mirror keeps it.</summary>
        [field: NonSerialized] public bool isLocalPlayer { get; internal set; }

        /// <summary>Owned by this process's client.</summary>
        [field: NonSerialized] public bool isOwned { get; internal set; }

        /// <summary>On the server: the connection of the client that owns the object.</summary>
        [field: NonSerialized] public NetworkConnectionToClient connectionToClient { get; internal set; }

        /// <summary>On the client: its connection to the server, for its own player object.</summary>
        [field: NonSerialized] public NetworkConnection connectionToServer { get; internal set; }

        /// <summary>The NetworkBehaviours of the object and its children, in component order.</summary>
        public NetworkBehaviour[] NetworkBehaviours
        {
            get
            {
                if (behaviours == null) behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
                return behaviours;
            }
        }

        internal static uint GetNextNetworkId() => nextNetworkId++;

        internal static void ResetStatics() => nextNetworkId = 1;

        /// <summary>The object spawned under that id on the reading side (the server's, else the client's), if it still exists.</summary>
        internal static NetworkIdentity FindSpawned(uint id)
        {
            Dictionary<uint, NetworkIdentity> spawned = NetworkServer.active ? NetworkServer.spawned : NetworkClient.spawned;
            return spawned.TryGetValue(id, out NetworkIdentity identity) && identity != null ? identity : null;
        }

        internal void OnStartServer()
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { behaviour.OnStartServer(); }
                catch (Exception e) { Debug.LogException(e, behaviour); }
            }
        }

        internal void OnStopServer()
        {
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { behaviour.OnStopServer(); }
                catch (Exception e) { Debug.LogException(e, behaviour); }
            }
        }

        internal void OnStartClient()
        {
            if (clientStarted) return;
            clientStarted = true;
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { behaviour.OnStartClient(); }
                catch (Exception e) { Debug.LogException(e, behaviour); }
            }
        }

        internal void OnStartLocalPlayer()
        {
            if (localPlayerStarted) return;
            localPlayerStarted = true;
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { behaviour.OnStartLocalPlayer(); }
                catch (Exception e) { Debug.LogException(e, behaviour); }
            }
        }

        /// <summary>Only for an object whose client side was started.</summary>
        internal void OnStopClient()
        {
            if (!clientStarted) return;
            clientStarted = false;
            localPlayerStarted = false;
            foreach (NetworkBehaviour behaviour in NetworkBehaviours)
            {
                try { behaviour.OnStopClient(); }
                catch (Exception e) { Debug.LogException(e, behaviour); }
            }
        }

        /// <summary>An object destroyed while still spawned is unspawned first, so its stop callbacks run.</summary>
        void OnDestroy()
        {
            if (isServer && !destroyCalled && netId != 0 && NetworkServer.active) NetworkServer.Destroy(gameObject);
            if (NetworkClient.localPlayer == this) NetworkClient.localPlayer = null;
        }
    }
}
