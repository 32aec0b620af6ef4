// Stand-in for what Mirror's weaver generates (the library cannot be had here): the weaver stand-in (Mirror/Weaver)
// inserts a call of RemoteCalls.Intercept at the top of each [Command] and [ClientRpc] method, which sends the call as a
// message when it is to run on the other side; the receiving side reads the arguments and runs the method's body. The
// [SyncVar] fields are written and read with the game's Writer<T>/Reader<T>, and their hooks called on a change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    public static class RemoteCalls
    {
        /// <summary>The call that the receiving side is running now: its inserted call lets the body run.</summary>
        static (NetworkBehaviour behaviour, MethodBase method) running;

        static readonly Dictionary<(Type, ushort), MethodInfo> methods = new Dictionary<(Type, ushort), MethodInfo>();

        /// <summary>
        /// Inserted at the top of each [Command] and [ClientRpc] method; true when the body is not to run here. A Command
        /// runs in place on the host, else goes from the object's owner (unless requiresAuthority is off) to the server.
        /// A ClientRpc goes from the server to every ready client observing the object, and runs in place for the host's
        /// own client.
        /// </summary>
        public static bool Intercept(NetworkBehaviour behaviour, RuntimeMethodHandle methodHandle, RuntimeTypeHandle declaringType, object[] args)
        {
            MethodBase method = MethodBase.GetMethodFromHandle(methodHandle, declaringType);
            if (ReferenceEquals(running.behaviour, behaviour) && running.method == method)
            {
                running = default;
                return false;
            }
            string name = method.DeclaringType.FullName + "." + method.Name;
            if (method.GetCustomAttribute<CommandAttribute>() is CommandAttribute command)
            {
                if (!NetworkClient.active)
                {
                    Debug.LogError($"Command Function {name} called on {behaviour.name} without an active client.");
                    return true;
                }
                if (command.requiresAuthority && !behaviour.isLocalPlayer && !behaviour.isOwned)
                {
                    Debug.LogWarning($"Command Function {name} called on {behaviour.name} without authority.");
                    return true;
                }
                if (NetworkClient.activeHost) return false;
                NetworkClient.connection.Send(new CommandMessage { netId = behaviour.netId, componentIndex = behaviour.ComponentIndex, functionHash = Hash(method), payload = WriteArguments(method, args) });
                return true;
            }
            if (!NetworkServer.active)
            {
                Debug.LogError($"RPC Function {name} called on client.");
                return true;
            }
            var rpc = new RpcMessage { netId = behaviour.netId, componentIndex = behaviour.ComponentIndex, functionHash = Hash(method), payload = WriteArguments(method, args) };
            foreach (NetworkConnectionToClient conn in behaviour.netIdentity.observers.ToList())
                if (conn != NetworkServer.localConnection && conn.isReady) conn.Send(rpc);
            return !NetworkClient.activeHost;
        }

        /// <summary>On the server: a client's Command, run if the client owns the object (or no authority is required).</summary>
        internal static void OnCommand(NetworkConnectionToClient conn, CommandMessage message)
        {
            if (!NetworkServer.spawned.TryGetValue(message.netId, out NetworkIdentity identity) || identity == null)
            {
                Debug.LogWarning($"Spawned object not found when handling Command message netId={message.netId}");
                return;
            }
            MethodInfo method = Find(identity, message.componentIndex, message.functionHash, out NetworkBehaviour behaviour);
            if (method == null) return;
            if (method.GetCustomAttribute<CommandAttribute>().requiresAuthority && identity.connectionToClient != conn)
            {
                Debug.LogWarning($"Command for object without authority [netId={message.netId}]");
                return;
            }
            Run(behaviour, method, message.payload);
        }

        /// <summary>On a client: the server's ClientRpc.</summary>
        internal static void OnRpc(RpcMessage message)
        {
            if (!NetworkClient.spawned.TryGetValue(message.netId, out NetworkIdentity identity) || identity == null)
            {
                Debug.LogWarning($"Spawned object not found when handling ClientRpc message [netId={message.netId}].");
                return;
            }
            MethodInfo method = Find(identity, message.componentIndex, message.functionHash, out NetworkBehaviour behaviour);
            if (method != null) Run(behaviour, method, message.payload);
        }

        static MethodInfo Find(NetworkIdentity identity, byte componentIndex, ushort hash, out NetworkBehaviour behaviour)
        {
            NetworkBehaviour[] behaviours = identity.NetworkBehaviours;
            behaviour = componentIndex < behaviours.Length ? behaviours[componentIndex] : null;
            if (behaviour == null) return null;
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, hash), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => (m.IsDefined(typeof(CommandAttribute)) || m.IsDefined(typeof(ClientRpcAttribute))) && Hash(m) == hash);
                methods[(type, hash)] = method;
            }
            if (method == null) Debug.LogWarning($"No remote call with hash {hash} on {type}.");
            return method;
        }

        static void Run(NetworkBehaviour behaviour, MethodInfo method, ArraySegment<byte> payload)
        {
            var reader = new NetworkReader(payload);
            object[] args = method.GetParameters().Select(p => Read(reader, p.ParameterType)).ToArray();
            running = (behaviour, method);
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            finally
            {
                running = default;
            }
        }

        /// <summary>A stable 16-bit hash of the method's type, name and parameter types.</summary>
        static ushort Hash(MethodBase method)
        {
            string text = method.DeclaringType.FullName + "." + method.Name + "(" + string.Join(",", method.GetParameters().Select(p => p.ParameterType.FullName)) + ")";
            return (ushort)(NetworkClient.AssetIdOf(text) & 0xFFFF);
        }

        static ArraySegment<byte> WriteArguments(MethodBase method, object[] args)
        {
            var writer = new NetworkWriter();
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < parameters.Length; i++) Write(writer, parameters[i].ParameterType, args[i]);
            return writer.ToArraySegment();
        }

        static readonly MethodInfo writeMethod = typeof(NetworkWriter).GetMethod(nameof(NetworkWriter.Write));
        static readonly MethodInfo readMethod = typeof(NetworkReader).GetMethod(nameof(NetworkReader.Read));

        /// <summary>Writes the value with the Writer&lt;T&gt; of its declared type.</summary>
        internal static void Write(NetworkWriter writer, Type type, object value) => writeMethod.MakeGenericMethod(type).Invoke(writer, new[] { value });

        /// <summary>Reads a value with the Reader&lt;T&gt; of the type.</summary>
        internal static object Read(NetworkReader reader, Type type) => readMethod.MakeGenericMethod(type).Invoke(reader, null);
    }

    /// <summary>The [SyncVar] fields of an object's NetworkBehaviours, in component order.</summary>
    internal static class SyncVars
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Of(NetworkBehaviour behaviour)
        {
            Type type = behaviour.GetType();
            if (!fields.TryGetValue(type, out FieldInfo[] found))
                fields[type] = found = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.IsDefined(typeof(SyncVarAttribute))).ToArray();
            return found;
        }

        static IEnumerable<(NetworkBehaviour behaviour, FieldInfo field)> All(NetworkIdentity identity) =>
            identity.NetworkBehaviours.SelectMany(b => Of(b).Select(f => (b, f)));

        /// <summary>The bytes of each SyncVar.</summary>
        internal static byte[][] WriteFields(NetworkIdentity identity) => All(identity).Select(s =>
        {
            var writer = new NetworkWriter();
            RemoteCalls.Write(writer, s.field.FieldType, s.field.GetValue(s.behaviour));
            return writer.ToArray();
        }).ToArray();

        /// <summary>Every SyncVar, one after the other.</summary>
        internal static ArraySegment<byte> Write(NetworkIdentity identity) => WriteFields(identity).SelectMany(b => b).ToArray();

        /// <summary>Sets each SyncVar whose bytes differ from its value here and calls its hook with the old and new value.</summary>
        internal static void Read(NetworkIdentity identity, ArraySegment<byte> payload)
        {
            byte[][] before = WriteFields(identity);
            var reader = new NetworkReader(payload);
            var changed = new List<(NetworkBehaviour, FieldInfo, object)>();
            int i = 0;
            foreach ((NetworkBehaviour behaviour, FieldInfo field) in All(identity).ToList())
            {
                int start = reader.Position;
                object value = RemoteCalls.Read(reader, field.FieldType);
                if (payload.AsSpan(start, reader.Position - start).SequenceEqual(before[i++])) continue;
                changed.Add((behaviour, field, field.GetValue(behaviour)));
                field.SetValue(behaviour, value);
            }
            foreach ((NetworkBehaviour behaviour, FieldInfo field, object old) in changed) CallHook(behaviour, field, old);
        }

        /// <summary>The host's client: the hooks of the SyncVars whose bytes changed, with the old value read back.</summary>
        internal static void CallHooks(NetworkIdentity identity, byte[][] before, byte[][] now)
        {
            int i = 0;
            foreach ((NetworkBehaviour behaviour, FieldInfo field) in All(identity).ToList())
            {
                if (!before[i].AsSpan().SequenceEqual(now[i])) CallHook(behaviour, field, RemoteCalls.Read(new NetworkReader(before[i]), field.FieldType));
                i++;
            }
        }

        static void CallHook(NetworkBehaviour behaviour, FieldInfo field, object old)
        {
            string hook = field.GetCustomAttribute<SyncVarAttribute>().hook;
            if (string.IsNullOrEmpty(hook)) return;
            MethodInfo method = behaviour.GetType().GetMethod(hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try { method.Invoke(behaviour, new[] { old, field.GetValue(behaviour) }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
