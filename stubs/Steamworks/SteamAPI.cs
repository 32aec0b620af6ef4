// Stand-in for Steamworks.NET's SteamAPI and callback dispatch (Steam cannot be reached here): the API starts with a
// signed-in local user, recorded with its name in the Steam store; callbacks wait in a queue until RunCallbacks delivers
// them, with the changes of the store's lobbies that the user is in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;

        /// <summary>Starts the API. Steam cannot be reached: the user is the stand-in's local user, always signed in, and the
        /// other processes know its name from the Steam store.</summary>
        public static bool Init()
        {
            SteamStore.WriteUser(SteamUser.LocalUser, SteamUser.PersonaName, -1);
            initialized = true;
            return true;
        }

        /// <summary>Delivers the callbacks queued before this call, and those of the lobby changes in the store, to the
        /// Callback objects registered for them.</summary>
        public static void RunCallbacks()
        {
            if (!initialized) throw new InvalidOperationException("Callback dispatcher is not initialized.");
            SteamMatchmaking.RaiseChanges();
            CallbackDispatcher.RunFrame();
        }

        /// <summary>Stops the API: the local user leaves its lobbies, queued callbacks are dropped.</summary>
        public static void Shutdown()
        {
            if (!initialized) return;
            SteamMatchmaking.LeaveAllLobbies();
            CallbackDispatcher.Clear();
            initialized = false;
        }

        /// <summary>Like Steamworks.NET, every call made before Init (or after Shutdown) throws.</summary>
        internal static void TestIfAvailable()
        {
            if (!initialized) throw new InvalidOperationException("Steamworks is not initialized.");
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            initialized = false;
            CallbackDispatcher.Clear();
            SteamMatchmaking.ResetStatics();
            SteamUserStats.ResetStatics();
        }
    }

    /// <summary>
    /// The queue of callbacks and the Callback objects that receive them. A Callback whose handler belongs to an engine
    /// object that was destroyed is dropped, as the garbage collector would in time drop it in the engine.
    /// </summary>
    internal static class CallbackDispatcher
    {
        static readonly List<ICallbackReceiver> registered = new List<ICallbackReceiver>();
        static readonly Queue<object> queue = new Queue<object>();

        internal static void Register(ICallbackReceiver callback)
        {
            if (!registered.Contains(callback)) registered.Add(callback);
        }

        /// <summary>Queues a callback for the local user.</summary>
        internal static void Post<T>(T value) where T : struct => queue.Enqueue(value);

        internal static void RunFrame()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.Count > 0; i++)
            {
                object value = queue.Dequeue();
                registered.RemoveAll(c => c.OwnerDestroyed);
                foreach (ICallbackReceiver callback in registered.ToArray())
                {
                    if (!callback.Accepts(value)) continue;
                    try { callback.Dispatch(value); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        internal static void Clear()
        {
            registered.Clear();
            queue.Clear();
        }
    }

    internal interface ICallbackReceiver
    {
        bool OwnerDestroyed { get; }
        bool Accepts(object value);
        void Dispatch(object value);
    }

    /// <summary>Receives the callbacks of type T while it is registered.</summary>
    public sealed class Callback<T> : ICallbackReceiver where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);

        public Callback(DispatchDelegate func)
        {
            this.func = func ?? throw new Exception("Callback function must not be null.");
            CallbackDispatcher.Register(this);
        }

        bool ICallbackReceiver.OwnerDestroyed => func.Target is UnityEngine.Object owner && owner == null;

        bool ICallbackReceiver.Accepts(object value) => value is T;

        void ICallbackReceiver.Dispatch(object value) => func((T)value);
    }

    /// <summary>The handle of an asynchronous call; its result comes as a callback.</summary>
    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }

        public bool Equals(SteamAPICall_t other) => m_SteamAPICall == other.m_SteamAPICall;
        public override bool Equals(object other) => other is SteamAPICall_t call && Equals(call);
        public override int GetHashCode() => m_SteamAPICall.GetHashCode();
        public override string ToString() => m_SteamAPICall.ToString();
    }
}
