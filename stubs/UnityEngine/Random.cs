// Stand-in for UnityEngine.Random (the engine cannot be had here): one seeded generator for the whole game.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random(0);

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>Inclusive of both ends.</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);

        /// <summary>Max exclusive; when max is not above min, min is returned.</summary>
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);

        public static float value => (float)generator.NextDouble();

        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }
}
