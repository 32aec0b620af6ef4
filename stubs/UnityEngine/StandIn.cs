// Stand-in-only entry points of the engine stand-in (the engine cannot be had here): start, frame stepping,
// prefab assets and what was logged. The game's code never calls these; the host and the tests do.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Seconds each frame adds to Time.time.</summary>
        public static float FrameStep = 1f / 60f;

        /// <summary>Debug output goes to the console while this is set.</summary>
        public static bool LogToConsole = true;

        public static bool QuitRequested { get; internal set; }

        internal static readonly List<string> errors = new List<string>();

        /// <summary>The errors and exceptions logged since the engine started.</summary>
        public static IReadOnlyList<string> Errors => errors;

        /// <summary>Starts the engine afresh: no objects, time zero, Random seeded anew, the main-thread context on this
        /// thread, then the [RuntimeInitializeOnLoadMethod]s, BeforeSceneLoad first.</summary>
        public static void Start()
        {
            Engine.Reset();
            errors.Clear();
            QuitRequested = false;
            Random.InitState(System.Environment.TickCount);
            SynchronizationContext.SetSynchronizationContext(Engine.context);
            Engine.RunInitializeOnLoadMethods();
        }

        /// <summary>Sets the type's place in the project's script execution order (default 0; lower runs first): its
        /// scripts' Start, updates and OnApplicationQuit come before or after the others'.</summary>
        public static void SetExecutionOrder(System.Type type, int order) => Engine.executionOrder[type] = order;

        public static void Frame() => Engine.Frame();

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Frame();
        }

        /// <summary>Runs frames until the given game time has passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-6f) Engine.Frame();
        }

        /// <summary>Makes a GameObject that is an asset, not part of the scene: its scripts do not run until it is instantiated.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name, false) { isPrefabAsset = true };
            go.AddComponentCore(new Transform(), false);
            return go;
        }
    }
}
