// Stand-in for the Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*) (it cannot be
// had here): scenes load by name from the stand-in's scene registry (StandIn.RegisterScene) at the end of the frame they
// are asked in; assets load by key from those the host registered (StandIn.RegisterAsset) or, for text assets, from the
// file at that path beside the program. An operation completes at the start of the next frame (or at once on
// WaitForCompletion); a coroutine can yield its handle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    /// <summary>The shared state of the handles of one operation.</summary>
    internal sealed class Operation<T>
    {
        internal T result;
        internal AsyncOperationStatus status;
        internal bool done;
        internal Action<AsyncOperationHandle<T>> completed;
        /// <summary>Does the work now (for WaitForCompletion) if it has not been done.</summary>
        internal Action runNow;

        internal void Succeed(T value) => Finish(value, AsyncOperationStatus.Succeeded);

        /// <summary>Logs the error, as the package does, and completes without a result.</summary>
        internal void Fail(Exception e)
        {
            Debug.LogException(e);
            Finish(default, AsyncOperationStatus.Failed);
        }

        void Finish(T value, AsyncOperationStatus s)
        {
            if (done) return;
            result = value;
            status = s;
            done = true;
            Action<AsyncOperationHandle<T>> handlers = completed;
            completed = null;
            handlers?.Invoke(new AsyncOperationHandle<T>(this));
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IStandInOperation
    {
        readonly Operation<TObject> op;

        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        Operation<TObject> Op => op ?? throw new InvalidOperationException("Attempting to use an invalid operation handle");

        public bool IsDone => op != null && op.done;
        public AsyncOperationStatus Status => Op.status;
        public TObject Result => Op.result;

        bool IStandInOperation.IsDone => IsDone;

        /// <summary>Raised when the operation completes; a handler added after that runs at the start of the next frame.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                Operation<TObject> o = Op;
                if (o.done)
                {
                    AsyncOperationHandle<TObject> self = this;
                    FrameScheduler.NextFrame(() => value?.Invoke(self));
                }
                else o.completed += value;
            }
            remove
            {
                if (op != null) op.completed -= value;
            }
        }

        /// <summary>Finishes the operation now and gives its result.</summary>
        public TObject WaitForCompletion()
        {
            Operation<TObject> o = Op;
            if (!o.done) o.runNow?.Invoke();
            return o.result;
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>A scene loaded through Addressables.</summary>
    public struct SceneInstance
    {
        internal Scene scene;

        public Scene Scene => scene;
    }
}

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"No Location found for Key={key}, Type={type}") { }
    }

    public static class Addressables
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static void Register(string key, Object asset) => assets[key] = asset;

        /// <summary>Loads the scene registered under the key at the end of this frame; the handle completes at the start
        /// of the next. An unknown key fails.</summary>
        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            var op = new Operation<SceneInstance>();
            string name = key?.ToString();
            if (name == null || SceneRegistry.Find(name) < 0)
            {
                FrameScheduler.NextFrame(() => op.Fail(new InvalidKeyException(key, typeof(SceneInstance))));
                return new AsyncOperationHandle<SceneInstance>(op);
            }
            bool loaded = false;
            op.runNow = () =>
            {
                loaded = true;
                op.Succeed(new SceneInstance { scene = SceneRegistry.LoadNow(name, loadMode) });
            };
            FrameScheduler.EndOfFrame(() =>
            {
                if (loaded) return;
                loaded = true;
                try
                {
                    var instance = new SceneInstance { scene = SceneRegistry.LoadNow(name, loadMode) };
                    FrameScheduler.NextFrame(() => op.Succeed(instance));
                }
                catch (Exception e)
                {
                    FrameScheduler.NextFrame(() => op.Fail(e));
                }
            });
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        /// <summary>The asset registered under the key or, for a text asset, the file at that path (beside the program,
        /// else under the current folder); it completes at the start of the next frame. An unknown key fails.</summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var op = new Operation<TObject>();
            op.runNow = () =>
            {
                if (op.done) return;
                object found = Find(key?.ToString(), typeof(TObject));
                if (found is TObject asset) op.Succeed(asset);
                else op.Fail(new InvalidKeyException(key, typeof(TObject)));
            };
            FrameScheduler.NextFrame(op.runNow);
            return new AsyncOperationHandle<TObject>(op);
        }

        static object Find(string key, Type type)
        {
            if (key == null) return null;
            if (assets.TryGetValue(key, out Object registered) && registered != null && type.IsInstanceOfType(registered)) return registered;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                foreach (string folder in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                {
                    string path = Path.Combine(folder, key);
                    if (File.Exists(path)) return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
                }
            }
            return null;
        }
    }
}

namespace UnityEngine
{
    public static partial class StandIn
    {
        /// <summary>Makes an asset loadable through Addressables under the key (the engine would find it in a build).</summary>
        public static void RegisterAsset(string key, Object asset) => AddressableAssets.Addressables.Register(key, asset);
    }
}
