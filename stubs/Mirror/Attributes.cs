// Stand-in for Mirror's attributes (the library cannot be had here): the weaver stand-in makes the [Command] and
// [ClientRpc] methods remote calls (RemoteCalls), and the server keeps the [SyncVar] fields in step (SyncVars).
using System;
using UnityEngine;

namespace Mirror
{
    /// <summary>A field the server keeps in step on the clients; hook names the method called on change.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : PropertyAttribute
    {
        public string hook;
    }

    /// <summary>A method a client calls on the server; only the object's owner may, unless requiresAuthority is off.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool requiresAuthority = true;
    }

    /// <summary>A method the server calls on every client.</summary>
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
