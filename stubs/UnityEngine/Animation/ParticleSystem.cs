// Stand-in for UnityEngine's ParticleSystem (the engine cannot be had here): play state only; no particles.
using System;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        [NonSerialized] bool playing;

        /// <summary>Played and not stopped since, on an active object.</summary>
        public bool isPlaying => playing && gameObject != null && gameObject.activeInHierarchy;

        public void Play() => playing = true;
        public void Stop() => playing = false;
    }
}
