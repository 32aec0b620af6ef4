// Part of the engine stand-in (the engine cannot be had here): work that the engine does at the edges of a frame,
// for scene loads (at the end of a frame) and the operations that report them (at the start of the next one).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class FrameScheduler
    {
        static readonly List<(int frame, Action action)> atStart = new List<(int, Action)>();
        static readonly List<Action> atEnd = new List<Action>();

        static FrameScheduler()
        {
            Engine.FrameStarting += RunStart;
            Engine.FrameEnded += RunEnd;
            Engine.Resetting += () => { atStart.Clear(); atEnd.Clear(); };
        }

        /// <summary>Runs the action at the start of the next frame.</summary>
        internal static void NextFrame(Action action) => atStart.Add((Time.frameCount + 1, action));

        /// <summary>Runs the action at the end of the current frame (after the frame's destructions).</summary>
        internal static void EndOfFrame(Action action) => atEnd.Add(action);

        static void RunStart()
        {
            var due = atStart.FindAll(x => x.frame <= Time.frameCount);
            atStart.RemoveAll(x => x.frame <= Time.frameCount);
            foreach (var item in due) Run(item.action);
        }

        static void RunEnd()
        {
            // What these actions schedule for the end of a frame waits for the next one.
            var due = new List<Action>(atEnd);
            atEnd.Clear();
            foreach (Action action in due) Run(action);
        }

        static void Run(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
