using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace TerraScape.Utilities
{
    /// <summary>
    /// Helpers for async code that runs on the main thread: waits in game time, waits that end
    /// when their token source is cancelled (all of them on quit), and logging of exceptions of
    /// tasks nobody awaits.
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// Used by every wait that is not given a token source of its own.
        /// </summary>
        private static CancellationTokenSource defaultTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Every token source handed to WaitOrCancel since the last CancelAllTokenSources.
        /// </summary>
        private static readonly HashSet<CancellationTokenSource> tokenSources = new HashSet<CancellationTokenSource>();

        /// <summary>
        /// Completes once the game time has advanced by seconds. It checks once per frame, so it
        /// follows the frame loop (and a paused loop) rather than the wall clock; 0 or less
        /// completes at once.
        /// </summary>
        public static async Task DelayTask(float seconds)
        {
            float endTime = Time.time + seconds;
            while (Time.time < endTime)
            {
                await Task.Yield();
            }
        }

        /// <summary>
        /// Completes when task completes or when the token source is cancelled, whichever comes
        /// first. A cancelled wait returns normally, so the code after the await still runs; an
        /// exception of task is passed on. Without a token source the shared default one is used.
        /// </summary>
        public static async Task WaitOrCancel(this Task task, CancellationTokenSource cancellationTokenSource = null)
        {
            CancellationTokenSource source = GetTokenSource(cancellationTokenSource);
            if (source.IsCancellationRequested)
            {
                return;
            }

            TaskCompletionSource<bool> cancelled = new TaskCompletionSource<bool>();
            using (source.Token.Register(() => cancelled.TrySetResult(true)))
            {
                Task finished = await Task.WhenAny(task, cancelled.Task);
                if (finished == task)
                {
                    // Awaited again to rethrow its exception, if it has one.
                    await task;
                }
            }
        }

        /// <summary>
        /// Awaits task and logs its exception instead of letting it vanish with an unobserved
        /// task; use it on tasks that are started and not awaited.
        /// </summary>
        public static async Task LogExceptions(this Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Cancels every token source that was handed out, so every pending WaitOrCancel returns;
        /// later waits get a fresh default source.
        /// </summary>
        public static void CancelAllTokenSources()
        {
            List<CancellationTokenSource> sources;
            lock (tokenSources)
            {
                sources = new List<CancellationTokenSource>(tokenSources);
                sources.Add(defaultTokenSource);
                tokenSources.Clear();
                defaultTokenSource = new CancellationTokenSource();
            }

            foreach (CancellationTokenSource source in sources)
            {
                try
                {
                    source.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private static CancellationTokenSource GetTokenSource(CancellationTokenSource cancellationTokenSource)
        {
            lock (tokenSources)
            {
                if (cancellationTokenSource == null)
                {
                    return defaultTokenSource;
                }

                tokenSources.Add(cancellationTokenSource);
                return cancellationTokenSource;
            }
        }
    }
}
