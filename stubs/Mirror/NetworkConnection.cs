// Stand-in for Mirror's connections (the library cannot be had here): the server's connection to each client and a
// client's connection to the server, paired in this process. The host's pair is the local connection (id 0).
using System;

namespace Mirror
{
    public abstract class NetworkConnection
    {
        public readonly int connectionId;

        /// <summary>Whether this side may receive spawned objects (set by Ready / SetClientReady).</summary>
        public bool isReady;

        /// <summary>The player object of this connection.</summary>
        public NetworkIdentity identity { get; internal set; }

        protected NetworkConnection(int networkConnectionId)
        {
            connectionId = networkConnectionId;
        }

        /// <summary>Packs the message into bytes and hands them to the other end.</summary>
        public void Send<T>(T message) where T : struct, NetworkMessage
        {
            byte[] data = MessageHandlers.Pack(message);
            Deliver(data);
        }

        internal abstract void Deliver(byte[] data);

        public abstract void Disconnect();

        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>The server's end of a client's connection.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        /// <summary>The client at the other end.</summary>
        internal InProcessClient client;

        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

        internal override void Deliver(byte[] data)
        {
            InProcessClient receiver = client;
            if (receiver == null) return;
            NetworkLoop.Post(receiver.player, () => receiver.OnData(data));
        }

        /// <summary>The server drops this client: the server forgets it now, the client learns of it afterwards.</summary>
        public override void Disconnect()
        {
            InProcessClient receiver = client;
            client = null;
            isReady = false;
            NetworkServer.OnTransportDisconnected(this);
            if (receiver != null) NetworkLoop.Post(receiver.player, receiver.TransportDisconnected);
        }
    }

    /// <summary>The client's end of its connection to the server.</summary>
    public class NetworkConnectionToServer : NetworkConnection
    {
        /// <summary>The server's end of this connection.</summary>
        internal NetworkConnectionToClient serverSide;

        public NetworkConnectionToServer() : base(0) { }

        internal override void Deliver(byte[] data)
        {
            NetworkConnectionToClient receiver = serverSide;
            if (receiver == null) return;
            NetworkLoop.Post(NetworkServer.player, () => NetworkServer.OnData(receiver, data));
        }

        /// <summary>The client leaves: the server learns of it afterwards.</summary>
        public override void Disconnect()
        {
            NetworkConnectionToClient receiver = serverSide;
            serverSide = null;
            isReady = false;
            if (receiver != null)
            {
                receiver.client = null;
                NetworkLoop.Post(NetworkServer.player, () => NetworkServer.OnTransportDisconnected(receiver));
            }
        }
    }

    /// <summary>The server's end of the host's own client.</summary>
    internal sealed class LocalConnectionToClient : NetworkConnectionToClient
    {
        internal LocalConnectionToClient() : base(0) { }

        public override void Disconnect()
        {
            InProcessClient receiver = client;
            client = null;
            isReady = false;
            NetworkServer.RemoveLocalConnection();
            if (receiver != null) NetworkLoop.Post(receiver.player, receiver.TransportDisconnected);
        }
    }

    /// <summary>The host's client end: what it sends reaches the server at once, as in Mirror's host mode.</summary>
    internal sealed class LocalConnectionToServer : NetworkConnectionToServer
    {
        internal override void Deliver(byte[] data)
        {
            NetworkConnectionToClient receiver = serverSide;
            if (receiver != null) NetworkServer.OnData(receiver, data);
        }

        public override void Disconnect()
        {
            NetworkConnectionToClient receiver = serverSide;
            serverSide = null;
            isReady = false;
            if (receiver != null)
            {
                receiver.client = null;
                NetworkServer.RemoveLocalConnection();
            }
        }
    }
}
