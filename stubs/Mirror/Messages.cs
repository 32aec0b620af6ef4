// Stand-in for Mirror's network messages (the library cannot be had here): the message structs that the game's
// GeneratedNetworkCode writes and reads, with the fields it names.
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>Marks a struct that can be sent as a message.</summary>
    public interface NetworkMessage { }

    public enum SceneOperation : byte
    {
        Normal,
        LoadAdditive,
        UnloadAdditive
    }

    public struct TimeSnapshotMessage : NetworkMessage { }

    public struct ReadyMessage : NetworkMessage { }

    public struct NotReadyMessage : NetworkMessage { }

    public struct AddPlayerMessage : NetworkMessage { }

    /// <summary>Tells clients to change to the named scene; with customHandling the game loads it itself.</summary>
    public struct SceneMessage : NetworkMessage
    {
        public string sceneName;
        public SceneOperation sceneOperation;
        public bool customHandling;
    }

    public struct CommandMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct RpcMessage : NetworkMessage
    {
        public uint netId;
        public byte componentIndex;
        public ushort functionHash;
        public ArraySegment<byte> payload;
    }

    public struct RpcBufferMessage : NetworkMessage
    {
        public ArraySegment<byte> payload;
    }

    /// <summary>Tells a client that an object of the server exists for it.</summary>
    public struct SpawnMessage : NetworkMessage
    {
        public uint netId;
        public bool isLocalPlayer;
        public bool isOwner;
        public ulong sceneId;
        public uint assetId;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
        public ArraySegment<byte> payload;
    }

    public struct ChangeOwnerMessage : NetworkMessage
    {
        public uint netId;
        public bool isOwner;
        public bool isLocalPlayer;
    }

    public struct ObjectSpawnStartedMessage : NetworkMessage { }

    public struct ObjectSpawnFinishedMessage : NetworkMessage { }

    /// <summary>Tells a client that an object of the server is gone.</summary>
    public struct ObjectDestroyMessage : NetworkMessage
    {
        public uint netId;
    }

    public struct ObjectHideMessage : NetworkMessage
    {
        public uint netId;
    }

    public struct EntityStateMessage : NetworkMessage
    {
        public uint netId;
        public ArraySegment<byte> payload;
    }

    public struct NetworkPingMessage : NetworkMessage
    {
        public double clientTime;
    }

    public struct NetworkPongMessage : NetworkMessage
    {
        public double clientTime;
        public double serverTime;
    }

    /// <summary>A NetworkBehaviour as it travels: the netId of its object and its index among the object's components.</summary>
    public struct NetworkBehaviourSyncVar : IEquatable<NetworkBehaviourSyncVar>
    {
        public uint netId;
        public byte componentIndex;

        public NetworkBehaviourSyncVar(uint netId, int componentIndex)
        {
            this.netId = netId;
            this.componentIndex = (byte)componentIndex;
        }

        public bool Equals(NetworkBehaviourSyncVar other) => netId == other.netId && componentIndex == other.componentIndex;
        public override bool Equals(object obj) => obj is NetworkBehaviourSyncVar other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(netId, componentIndex);
    }
}
