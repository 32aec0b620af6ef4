// Stand-in for UnityEngine.VFX's VisualEffect (the engine cannot be had here): play state only; nothing is simulated.
using System;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        [NonSerialized] bool playing;

        /// <summary>Whether Play was called more recently than Stop.</summary>
        internal bool IsPlaying => playing;

        public void Play() => playing = true;
        public void Stop() => playing = false;
    }
}
