// Stand-in for UnityEngine.Time (the engine cannot be had here): each frame advances by a fixed step, so runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            deltaTime = 0f;
            time = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = StandIn.FrameStep;
            time += deltaTime;
            realtimeSinceStartup += deltaTime;
        }
    }
}
