// Stand-in for UnityEngine.VFX's VisualEffect (the engine cannot be had here): nothing is simulated.

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        public void Play() { }
        public void Stop() { }
    }
}
