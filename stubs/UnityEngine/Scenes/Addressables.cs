// Stand-in for the Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*) (it cannot be
// had here): scenes load by name from the stand-in's scene registry (StandIn.RegisterScene) at the end of the frame they
// are asked in; text assets load by key from the file at that path beside the program. An operation completes at the start of the next frame (or at once on
// WaitForCompletion); a coroutine can yield its handle.
using System;
using System.Collections;
using System.IO;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    /// <summary>The shared state of the handles of one operation.</summary>
    internal sealed class Operation<T>
    {
        internal T result;
        internal bool done;
        /// <summary>Does the work now (for WaitForCompletion) if it has not been done.</summary>
        internal Action runNow;

        internal void Succeed(T value) => Finish(value);

        /// <summary>Logs the error, as the package does, and completes without a result.</summary>
        internal void Fail(Exception e)
        {
            Debug.LogException(e);
            Finish(default);
        }

        void Finish(T value)
        {
            if (done) return;
            result = value;
            done = true;
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IStandInOperation
    {
        readonly Operation<TObject> op;

        internal AsyncOperationHandle(Operation<TObject> op) { this.op = op; }

        Operation<TObject> Op => op ?? throw new InvalidOperationException("Attempting to use an invalid operation handle");

        public bool IsDone => op != null && op.done;

        bool IStandInOperation.IsDone => IsDone;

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
                SceneRegistry.LoadNow(name, loadMode);
                op.Succeed(new SceneInstance());
            };
            FrameScheduler.EndOfFrame(() =>
            {
                if (loaded) return;
                loaded = true;
                try
                {
                    SceneRegistry.LoadNow(name, loadMode);
                    FrameScheduler.NextFrame(() => op.Succeed(new SceneInstance()));
                }
                catch (Exception e)
                {
                    FrameScheduler.NextFrame(() => op.Fail(e));
                }
            });
            return new AsyncOperationHandle<SceneInstance>(op);
        }

        /// <summary>For a text asset, the file at that path (beside the program, else under the current folder); it
        /// completes at the start of the next frame. An unknown key fails.</summary>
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
