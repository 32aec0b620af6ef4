// Stand-in for Mirror's attributes (the library cannot be had here). Without Mirror's code weaver they only mark the
// game's methods and fields: a [Command] or [ClientRpc] method is a plain call that runs in place, and a [SyncVar] is a
// plain field (its hook runs only where the game calls it).
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>A field the server would keep in step on the clients; hook names the method called on change.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : PropertyAttribute
    {
        public string hook;
    }

    /// <summary>A method a client would call on the server.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    /// <summary>A method the server would call on every client.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    /// <summary>A method meant to run only where the server is active.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerAttribute : Attribute { }

    /// <summary>Like [Server], without the warning.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerCallbackAttribute : Attribute { }

    /// <summary>A method meant to run only where the client is active.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientAttribute : Attribute { }
}
