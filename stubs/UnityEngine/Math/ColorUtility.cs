// Stand-in for UnityEngine's ColorUtility (the engine cannot be had here).
namespace UnityEngine
{
    public static class ColorUtility
    {
        /// <summary>"RRGGBBAA" in upper-case hex, each channel in 8 bits.</summary>
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }
}
