// Stand-in for Mirror's NetworkBehaviour (the library cannot be had here): the roles of its object, read from the
// object's NetworkIdentity, and the start/stop callbacks that the identity calls.
using UnityEngine;

namespace Mirror
{
    [RequireComponent(typeof(NetworkIdentity))]
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [System.NonSerialized] NetworkIdentity identity;

        /// <summary>The NetworkIdentity of this object (or of a parent).</summary>
        public NetworkIdentity netIdentity
        {
            get
            {
                if (identity == null) identity = GetComponentInParent<NetworkIdentity>();
                return identity;
            }
        }

        public bool isServer => netIdentity != null && netIdentity.isServer;
        /// <summary>The player object of this process's client.</summary>
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        /// <summary>Owned by this process's client.</summary>
        public bool isOwned => netIdentity != null && netIdentity.isOwned;
        public uint netId => netIdentity != null ? netIdentity.netId : 0;
        public NetworkConnection connectionToServer => netIdentity != null ? netIdentity.connectionToServer : null;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

        /// <summary>The index of this component among its identity's NetworkBehaviours.</summary>
        public byte ComponentIndex => (byte)System.Array.IndexOf(netIdentity.NetworkBehaviours, this);

        /// <summary>When the server spawns the object.</summary>
        public virtual void OnStartServer() { }

        /// <summary>When the server unspawns or destroys the object.</summary>
        public virtual void OnStopServer() { }

        /// <summary>When this process's client starts the object.</summary>
        public virtual void OnStartClient() { }

        /// <summary>When this process's client stops the object.</summary>
        public virtual void OnStopClient() { }

        /// <summary>After OnStartClient, on the player object of this process's client.</summary>
        public virtual void OnStartLocalPlayer() { }
    }
}
