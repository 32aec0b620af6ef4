// Stand-in for UnityEngine.Events (UnityEvent, UnityAction; the engine cannot be had here): listeners added in code, and
// persistent listeners (a target object and a method name, as the inspector sets them), which Instantiate copies.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A listener set in the inspector: a method called by name on an object, with the event's argument or a fixed one.</summary>
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public object argument;

        internal void Invoke(object[] eventArguments)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            object[] args = hasArgument ? new[] { argument } : eventArguments;
            MethodInfo method = null;
            for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.GetParameters().Length == args.Length) { method = m; break; }
            if (method == null) throw new MissingMethodException(target.GetType().Name, methodName);
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Copied by Instantiate (the Cloner points targets inside the copied hierarchy at the copies).
        internal List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string methodName, bool hasArgument, object argument)
            => persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = hasArgument, argument = argument });

        /// <summary>Removes the listeners added in code; the persistent ones stay, as in the engine.</summary>
        public abstract void RemoveAllListeners();

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToArray()) call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();

        /// <summary>Persistent listeners first, then those added in code, in the order they were added.</summary>
        public void Invoke()
        {
            InvokePersistent();
            foreach (UnityAction call in calls.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public override void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }
    }
}
