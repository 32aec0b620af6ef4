// Stand-in for the engine's player loop (the engine cannot be had here): object registry, life cycle in the
// engine's order, coroutines, Invoke, destruction at the end of the frame, and the main-thread synchronization context.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        /// <summary>The project's script execution order: a type's order (0 when not set); lower runs first.</summary>
        internal static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due)> pendingDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly MainThreadContext context = new MainThreadContext();
        static readonly HashSet<Object> destroying = new HashSet<Object>(ReferenceEqualityComparer.Instance);

        class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        /// <summary>Stand-ins that keep state per engine start (input, prefs, screen, scenes) clear it here.</summary>
        internal static event Action Resetting;

        internal static void Reset()
        {
            Resetting?.Invoke();
            foreach (GameObject go in AllGameObjects().ToList()) MarkDestroyed(go);
            roots.Clear();
            foreach (ScriptableObject so in scriptableObjects) so.destroyed = true;
            scriptableObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            context.Clear();
            Time.Reset();
        }

        /// <summary>Per-frame work of other stand-in parts (the tweens, the canvases), run each frame right after Update.</summary>
        internal static event Action AfterUpdate;

        internal static void Register(GameObject go) => roots.Add(go);

        internal static IEnumerable<GameObject> RootGameObjects() => roots.Where(g => !g.destroyed && !g.isPrefabAsset).ToList();

        /// <summary>Every live GameObject of the scene, depth first in hierarchy order (prefab assets left out).</summary>
        internal static IEnumerable<GameObject> AllGameObjects()
        {
            var result = new List<GameObject>();
            foreach (GameObject root in RootGameObjects()) Collect(root.transform, result);
            return result;
        }

        static void Collect(Transform t, List<GameObject> result)
        {
            result.Add(t.gameObject);
            foreach (Transform child in t.children) Collect(child, result);
        }

        internal static void Reparent(Transform t, Transform newParent)
        {
            // A RectTransform keeps its anchored position (not its local position) under the new parent, as in the engine.
            if (t is RectTransform rt) { rt.KeepAnchoredPositionWhile(() => ReparentCore(t, newParent)); return; }
            ReparentCore(t, newParent);
        }

        static void ReparentCore(Transform t, Transform newParent)
        {
            if (t.parentTransform != null) t.parentTransform.children.Remove(t);
            else roots.Remove(t.gameObject);
            t.parentTransform = newParent;
            if (newParent != null) newParent.children.Add(t);
            else roots.Add(t.gameObject);
        }

        /// <summary>Swaps the plain Transform for a subclass (RectTransform), keeping hierarchy and values.</summary>
        internal static Component ReplaceTransform(GameObject go, Type transformType)
        {
            Transform old = go.transform;
            if (transformType.IsInstanceOfType(old)) return old;
            var replacement = (Transform)Activator.CreateInstance(transformType, true);
            replacement.gameObject = go;
            replacement.localPosition = old.localPosition;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            replacement.parentTransform = old.parentTransform;
            if (old.parentTransform != null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
            foreach (Transform child in old.children) { child.parentTransform = replacement; replacement.children.Add(child); }
            old.children.Clear();
            old.destroyed = true;
            go.components[0] = replacement;
            return replacement;
        }

        // ---------------------------------------------------------------- life cycle

        internal static MethodInfo FindMessage(Type type, string name)
        {
            lock (messageCache)
            {
                if (messageCache.TryGetValue((type, name), out MethodInfo cached)) return cached;
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (found != null) break;
                }
                messageCache[(type, name)] = found;
                return found;
            }
        }

        /// <summary>Calls the named message if the object's class has it; an exception is logged, as the engine does.</summary>
        internal static void CallMessage(Object target, string name)
        {
            MethodInfo method = FindMessage(target.GetType(), name);
            if (method == null) return;
            try
            {
                object result = method.Invoke(target, null);
                // Any message whose method returns an IEnumerator becomes a coroutine of a
                // MonoBehaviour here, whatever its name, while Unity does this only for Start and
                // a few event messages and reports an error for others such as Update.
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
            }
        }

        static int OrderOf(MonoBehaviour mb) => executionOrder.TryGetValue(mb.GetType(), out int order) ? order : 0;

        static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.gameObject != null && !mb.gameObject.destroyed;

        internal static void OnComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            // The scripts run in the project's execution order, and in the order they were added within one order.
            int at = behaviours.Count;
            while (at > 0 && OrderOf(behaviours[at - 1]) > OrderOf(mb)) at--;
            behaviours.Insert(at, mb);
            if (mb.gameObject.activeInHierarchy) Activate(mb);
        }

        static void Activate(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallMessage(mb, "Awake");
            }
            if (Live(mb) && mb.enabled && !mb.onEnableCalled && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        static List<MonoBehaviour> BehavioursUnder(GameObject go)
        {
            var result = new List<MonoBehaviour>();
            CollectBehaviours(go, result);
            return result;
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> result)
        {
            foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb && !mb.destroyed) result.Add(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) CollectBehaviours(child.gameObject, result);
        }

        /// <summary>The object went active or inactive in the hierarchy: Awake/OnEnable or OnDisable, parents first.</summary>
        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in BehavioursUnder(go))
            {
                if (!Live(mb)) continue;
                if (active)
                {
                    if (mb.gameObject.activeInHierarchy) Activate(mb);
                }
                else
                {
                    Deactivate(mb);
                    StopAllCoroutines(mb);
                }
            }
        }

        internal static void OnEnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!Live(mb) || !mb.gameObject.activeInHierarchy) return;
            if (enabled) Activate(mb);
            else Deactivate(mb);
        }

        // ---------------------------------------------------------------- destruction

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!pendingDestroys.Any(p => ReferenceEquals(p.obj, obj))) pendingDestroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    if (!destroying.Add(go)) return;
                    List<MonoBehaviour> list = new List<MonoBehaviour>();
                    CollectAll(go, list);
                    foreach (MonoBehaviour mb in list) Deactivate(mb);
                    foreach (MonoBehaviour mb in list) if (mb.awoken && !mb.destroyed) CallMessage(mb, "OnDestroy");
                    if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
                    else roots.Remove(go);
                    MarkDestroyed(go);
                    destroying.Remove(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (!destroying.Add(m)) return;
                        Deactivate(m);
                        if (m.awoken) CallMessage(m, "OnDestroy");
                        StopAllCoroutines(m);
                        CancelInvoke(m, null);
                        behaviours.Remove(m);
                        destroying.Remove(m);
                    }
                    c.destroyed = true;
                    c.gameObject?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDisable");
                    CallMessage(so, "OnDestroy");
                    so.destroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void CollectAll(GameObject go, List<MonoBehaviour> result)
        {
            foreach (Component c in go.components) if (c is MonoBehaviour mb && !mb.destroyed) result.Add(mb);
            foreach (Transform child in go.transform.children.ToArray()) CollectAll(child.gameObject, result);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) MarkDestroyed(child.gameObject);
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb) { behaviours.Remove(mb); StopAllCoroutines(mb); CancelInvoke(mb, null); }
            }
            go.destroyed = true;
        }

        /// <summary>Destroys every scene object that is not kept with DontDestroyOnLoad (a single-mode scene load).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject root in RootGameObjects().Where(g => !g.dontDestroyOnLoad).ToList()) DestroyNow(root);
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!Live(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.lastStepFrame = Time.frameCount;
            c.wait = Coroutine.Wait.None;
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; break; }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.owner); c.done = true; break; }
                if (c.done) break;
                if (!moved) { c.stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: c.wait = Coroutine.Wait.NextFrame; return;
                    case WaitForSeconds w: c.wait = Coroutine.Wait.Seconds; c.resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: c.wait = Coroutine.Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: c.wait = Coroutine.Wait.FixedUpdate; return;
                    case Coroutine other: c.wait = Coroutine.Wait.Other; c.waitingOn = other; return;
                    case IStandInOperation op: c.wait = Coroutine.Wait.Operation; c.operation = op; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    default: c.wait = Coroutine.Wait.NextFrame; return;
                }
            }
            coroutines.Remove(c);
        }

        static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.done) { coroutines.Remove(c); continue; }
                if (!Live(c.owner)) { c.done = true; coroutines.Remove(c); continue; }
                if (ready(c)) Step(c);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine, IEnumerator enumerator)
        {
            foreach (Coroutine c in coroutines.Where(c => c.owner == owner && (c == routine || (enumerator != null && c.root == enumerator))).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
            => invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour target, string method)
            => invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToList())
            {
                if (!Live(entry.target)) { invokes.Remove(entry); continue; }
                if (Time.time < entry.due) continue;
                if (entry.repeat > 0f) entry.due += entry.repeat;
                else invokes.Remove(entry);
                // A target without the named method is skipped in silence by CallMessage, while
                // Unity logs an error that the method couldn't be called.
                CallMessage(entry.target, entry.method);
            }
        }

        // ---------------------------------------------------------------- the frame

        static List<MonoBehaviour> Running() => behaviours.Where(mb => Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy).ToList();

        static void Call(string message, bool needsStarted)
        {
            foreach (MonoBehaviour mb in Running())
                if (Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy && (!needsStarted || mb.started)) CallMessage(mb, message);
        }

        internal static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance();
            FrameStarting?.Invoke();

            // Start, before the first Update of every script enabled so far (also those enabled in another Start).
            List<MonoBehaviour> toStart;
            while ((toStart = Running().Where(mb => !mb.started).ToList()).Count > 0)
            {
                foreach (MonoBehaviour mb in toStart)
                {
                    mb.started = true;
                    if (Live(mb) && mb.enabled && mb.gameObject.activeInHierarchy) CallMessage(mb, "Start");
                }
            }

            // FixedUpdate runs exactly once per frame here, whatever the frame time, while Unity
            // runs it zero or more times per frame at its fixed timestep.
            Call("FixedUpdate", true);
            ResumeCoroutines(c => c.wait == Coroutine.Wait.FixedUpdate);
            Call("Update", true);
            AfterUpdate?.Invoke();
            RunInvokes();
            ResumeCoroutines(c => c.lastStepFrame < Time.frameCount && (
                c.wait == Coroutine.Wait.NextFrame
                || (c.wait == Coroutine.Wait.Seconds && Time.time >= c.resumeAt)
                || (c.wait == Coroutine.Wait.Other && (c.waitingOn == null || c.waitingOn.done))
                || (c.wait == Coroutine.Wait.Operation && c.operation.IsDone)));
            context.RunPending();
            Call("LateUpdate", true);
            ResumeCoroutines(c => c.wait == Coroutine.Wait.EndOfFrame);

            foreach (var pending in pendingDestroys.Where(p => Time.time >= p.due).ToList())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.obj);
            }
            FrameEnded?.Invoke();
        }

        /// <summary>Hooks of stand-ins that act at the frame's edges (scene loads at the end of a frame, their
        /// operations completing at the start of the next).</summary>
        internal static event Action FrameStarting;
        internal static event Action FrameEnded;

        internal static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.Where(mb => Live(mb) && mb.gameObject.activeInHierarchy).ToList()) CallMessage(mb, "OnApplicationQuit");
            // Then the game ends as the engine ends it: every object is destroyed (OnDisable, OnDestroy).
            foreach (GameObject root in RootGameObjects().ToList()) DestroyNow(root);
        }

        // ---------------------------------------------------------------- [RuntimeInitializeOnLoadMethod]

        internal static void RunInitializeOnLoadMethods()
        {
            try { System.Reflection.Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
            var methods = new List<(MethodInfo method, RuntimeInitializeLoadType type)>();
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly.IsDynamic || assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Microsoft") || assembly.FullName.StartsWith("xunit")) continue;
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types)
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null) methods.Add((m, attribute.loadType));
                    }
            }
            // Only AfterSceneLoad is held back; every other load type runs in one early batch, not
            // in Unity's separate stages before the scene loads.
            foreach (var (method, _) in methods.OrderBy(m => m.type == RuntimeInitializeLoadType.AfterSceneLoad ? 1 : 0))
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    /// <summary>Something a coroutine can wait on until it is done (scene loads, asset loads).</summary>
    internal interface IStandInOperation
    {
        bool IsDone { get; }
    }

    /// <summary>Runs continuations of async code on the main thread, inside the frame loop, as the engine does.</summary>
    internal sealed class MainThreadContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

        /// <summary>
        /// Send runs the callback at once on whatever thread calls it, while Unity's context does
        /// so only on the main thread and from other threads queues it and blocks until it has run.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        internal void Clear() { while (queue.TryDequeue(out _)) { } }

        /// <summary>Runs what was posted before this call; what those post runs next frame.</summary>
        internal void RunPending()
        {
            int count = queue.Count;
            for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
