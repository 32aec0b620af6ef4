// Stand-in for Mirror's message dispatch and network loop (the library cannot be had here): messages are packed into bytes
// (a ushort id of the message type, then the message through Writer<T>); what the sockets received is handled at the start
// of each frame, and the SyncVars are compared at its end.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    /// <summary>
    /// What one side of a connection would receive later: deliveries and connection events are queued and run in the
    /// order they were made, as soon as the outermost networking call (StartHost, StopClient, a Send from game code, ...)
    /// has returned. So a client learns of what the server did after the server's callback has finished, as in Mirror.
    /// </summary>
    internal static class NetworkLoop
    {
        static readonly Queue<Action> pending = new Queue<Action>();
        static int depth;
        static bool flushing;

        internal static void Post(Action action)
        {
            pending.Enqueue(action);
            if (depth == 0) Flush();
        }

        internal static void Run(Action action)
        {
            depth++;
            try
            {
                action();
            }
            finally
            {
                depth--;
                if (depth == 0) Flush();
            }
        }

        static void Flush()
        {
            if (flushing) return;
            flushing = true;
            depth++;
            try
            {
                while (pending.Count > 0)
                {
                    Action next = pending.Dequeue();
                    try { next(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            finally
            {
                depth--;
                flushing = false;
            }
        }

        /// <summary>At the start of a frame: what the sockets received, in order, for the server and the client.</summary>
        internal static void EarlyUpdate()
        {
            Run(() =>
            {
                while (Loopback.events.TryDequeue(out var e))
                {
                    try
                    {
                        if (e.server) NetworkServer.OnTransportEvent(e.id, e.kind, e.data);
                        else if (e.id == Loopback.clientAttempt) NetworkClient.OnTransportEvent(e.kind, e.data);
                    }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            });
        }

        /// <summary>At the end of a frame: the server sends the SyncVars that changed.</summary>
        internal static void LateUpdate() => Run(NetworkServer.SendChangedSyncVars);

        internal static void Reset()
        {
            pending.Clear();
            depth = 0;
            flushing = false;
        }
    }

    /// <summary>The id a message type travels under: a stable 16-bit hash of its full name.</summary>
    internal static class MessageId<T>
    {
        internal static readonly ushort Id = Hash(typeof(T).FullName);

        static ushort Hash(string text)
        {
            unchecked
            {
                int hash = 23;
                foreach (char c in text) hash = hash * 31 + c;
                return (ushort)(hash & 0xFFFF);
            }
        }
    }

    /// <summary>The handlers of one receiving side, by message id.</summary>
    internal sealed class MessageHandlers
    {
        readonly Dictionary<ushort, Action<NetworkConnection, NetworkReader>> handlers = new Dictionary<ushort, Action<NetworkConnection, NetworkReader>>();

        internal void Register<T>(Action<NetworkConnection, T> handler) where T : struct, NetworkMessage
            => handlers[MessageId<T>.Id] = (connection, reader) => handler(connection, reader.Read<T>());

        internal void Clear() => handlers.Clear();

        internal static byte[] Pack<T>(T message) where T : struct, NetworkMessage
        {
            var writer = new NetworkWriter();
            writer.WriteUShort(MessageId<T>.Id);
            writer.Write(message);
            return writer.ToArray();
        }

        /// <summary>Reads the message id and hands the rest to its handler; an unknown id is logged and dropped.</summary>
        internal void Handle(NetworkConnection connection, byte[] data)
        {
            var reader = new NetworkReader(data);
            ushort id = reader.ReadUShort();
            if (handlers.TryGetValue(id, out Action<NetworkConnection, NetworkReader> handler))
                handler(connection, reader);
            else
                Debug.LogWarning($"Unknown message id: {id} for connection: {connection}. This can happen if no handler was registered for this message.");
        }
    }
}
