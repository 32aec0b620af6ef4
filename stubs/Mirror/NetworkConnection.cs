// Stand-in for Mirror's connections (the library cannot be had here): the server's connection to each client and the
// client's connection to the server, through the transport's sockets. The host's own pair is the local connection (id 0),
// which hands messages on inside this process.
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
        public void Send<T>(T message) where T : struct, NetworkMessage => Deliver(MessageHandlers.Pack(message));

        internal abstract void Deliver(byte[] data);

        public abstract void Disconnect();

        public override string ToString() => $"connection({connectionId})";
    }

    /// <summary>The server's end of a client's connection.</summary>
    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int networkConnectionId) : base(networkConnectionId) { }

        internal override void Deliver(byte[] data) => Loopback.ServerSend(connectionId, data);

        /// <summary>The server drops this client; the server learns of it at the next frame's start.</summary>
        public override void Disconnect()
        {
            isReady = false;
            Loopback.ServerDisconnect(connectionId);
        }
    }

    /// <summary>The client's end of its connection to the server.</summary>
    public class NetworkConnectionToServer : NetworkConnection
    {
        public NetworkConnectionToServer() : base(0) { }

        internal override void Deliver(byte[] data) => Loopback.ClientSend(data);

        public override void Disconnect()
        {
            isReady = false;
            Loopback.ClientDisconnect();
        }
    }

    /// <summary>The server's end of the host's own client: what it sends reaches the client once the current networking
    /// call has returned (NetworkLoop).</summary>
    internal sealed class LocalConnectionToClient : NetworkConnectionToClient
    {
        internal LocalConnectionToClient() : base(0) { }

        internal override void Deliver(byte[] data) => NetworkLoop.Post(() => NetworkClient.OnData(data));

        public override void Disconnect()
        {
            isReady = false;
            NetworkServer.RemoveLocalConnection();
            NetworkLoop.Post(NetworkClient.TransportDisconnected);
        }
    }

    /// <summary>The host's client end: what it sends reaches the server at once, as in Mirror's host mode.</summary>
    internal sealed class LocalConnectionToServer : NetworkConnectionToServer
    {
        internal override void Deliver(byte[] data)
        {
            if (NetworkServer.localConnection != null) NetworkServer.OnData(NetworkServer.localConnection, data);
        }

        public override void Disconnect()
        {
            isReady = false;
            NetworkServer.RemoveLocalConnection();
        }
    }
}
