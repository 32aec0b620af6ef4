// Stand-in for UnityEngine's Sprite (the engine cannot be had here): a sprite holds its
// texture and rectangle and is drawn nowhere.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;

        /// <summary>A sprite over a part of a texture; pivot relative to that rectangle (0..1), kept in pixels as the engine does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
