// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) and UnityEngine's AsyncOperation (the
// engine cannot be had here): a scene is looked up by name in a registry that the host fills with scene builders
// (StandIn.RegisterScene). A load runs at the end of the frame it is asked in: a single-mode load destroys every object
// not kept with DontDestroyOnLoad, then the builder makes the scene's objects; the operation completes at the start of
// the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int handle;
        internal string sceneName;

        public string name => sceneName;
    }

    public static class SceneManager
    {
        /// <summary>The scene last loaded in single mode (or the first one loaded).</summary>
        public static Scene GetActiveScene() => SceneRegistry.Active;

        /// <summary>Loads the scene (single mode) at the end of this frame; null, with an error, for an unknown scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (SceneRegistry.Find(sceneName) < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var operation = new AsyncOperation();
            FrameScheduler.EndOfFrame(() =>
            {
                try { SceneRegistry.LoadNow(sceneName, LoadSceneMode.Single); }
                finally { FrameScheduler.NextFrame(operation.Complete); }
            });
            return operation;
        }
    }

    /// <summary>The scene builders (kept across engine starts) and the active scene (cleared at each start).</summary>
    internal static class SceneRegistry
    {
        static readonly List<(string name, Action build)> builders = new List<(string, Action)>();
        static Scene active;
        static int nextHandle = 1;

        static SceneRegistry()
        {
            Engine.Resetting += () => active = default;
        }

        internal static Scene Active => active;

        internal static void Register(string name, Action build)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("A scene needs a name.", nameof(name));
            if (build == null) throw new ArgumentNullException(nameof(build));
            int i = Find(name);
            if (i >= 0) builders[i] = (name, build);
            else builders.Add((name, build));
        }

        internal static int Find(string name) => builders.FindIndex(b => b.name == name);

        /// <summary>Single mode: destroys the scene's objects (not those kept with DontDestroyOnLoad); then runs the builder.</summary>
        internal static Scene LoadNow(string name, LoadSceneMode mode)
        {
            int i = Find(name);
            if (i < 0)
                throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            if (mode == LoadSceneMode.Single) Engine.DestroySceneObjects();
            var scene = new Scene { handle = nextHandle++, sceneName = name };
            if (mode == LoadSceneMode.Single || active.handle == 0) active = scene;
            builders[i].build();
            return scene;
        }
    }
}

namespace UnityEngine
{
    /// <summary>An operation that completes over frames; a coroutine can yield it.</summary>
    public class AsyncOperation : YieldInstruction, IStandInOperation
    {
        bool done;

        public bool isDone => done;

        bool IStandInOperation.IsDone => done;

        internal void Complete() => done = true;
    }

    public static partial class StandIn
    {
        /// <summary>Registers (or replaces) the builder of a scene; the game's scene loads find it by this name.</summary>
        public static void RegisterScene(string name, System.Action build) => SceneManagement.SceneRegistry.Register(name, build);

        /// <summary>Loads a scene at once (single mode), outside the frame loop: for the host's first scene.</summary>
        public static void LoadScene(string name) => SceneManagement.SceneRegistry.LoadNow(name, SceneManagement.LoadSceneMode.Single);
    }
}
