// Stand-in for UnityEngine's RectTransform, Rect and DrivenRectTransformTracker (the engine cannot be had here):
// the rectangle of a UI element from its anchors, pivot, size delta and the parent's rectangle, with the engine's math.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Computes a UI element's rectangle from its anchors, size delta and pivot within the parent
    /// RectTransform's rectangle, and uses a zero-size parent when there is none. The anchored
    /// position is stored only as the transform's local position, so every read recalculates it
    /// from the anchor reference point. The layout setters go through ChangeLayout, which records
    /// the anchored positions of the element and its RectTransform descendants first and writes
    /// them back after the change.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float m_XMin, m_YMin, m_Width, m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public Vector2 center { get => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; } }
        /// <summary>
        /// For a negative width this getter gives the smaller edge, unlike Unity, where xMin is
        /// always the stored x and xMax is x plus width. The same holds for yMin and yMax, so
        /// Contains here also accepts points in a rectangle of negative size, which Unity rejects.
        /// </summary>
        public float xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { float oldMax = xMax; m_XMin = value; m_Width = oldMax - m_XMin; } }
        public float yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { float oldMax = yMax; m_YMin = value; m_Height = oldMax - m_YMin; } }
        public float xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
        public float yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);

        public static bool operator ==(Rect a, Rect b) => a.m_XMin == b.m_XMin && a.m_YMin == b.m_YMin && a.m_Width == b.m_Width && a.m_Height == b.m_Height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object obj) => obj is Rect r && this == r;
        public override int GetHashCode() => HashCode.Combine(m_XMin, m_YMin, m_Width, m_Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchoredPositionZ = 8, Rotation = 16,
        ScaleX = 32, ScaleY = 64, ScaleZ = 128, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048,
        SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY, AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
        Scale = ScaleX | ScaleY | ScaleZ, AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY,
        Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY, Pivot = PivotX | PivotY
    }

    /// <summary>Records which properties of which rect transforms a layout drives (the inspector locks them).</summary>
    public struct DrivenRectTransformTracker
    {
        List<(Object driver, RectTransform rect, DrivenTransformProperties properties)> m_Tracked;

        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            if (m_Tracked == null) m_Tracked = new List<(Object, RectTransform, DrivenTransformProperties)>();
            m_Tracked.Add((driver, rectTransform, drivenProperties));
        }

        public void Clear() => m_Tracked?.Clear();
    }

    /// <summary>The transform of a UI element. The local position follows the anchored position: it is the anchor
    /// reference point in the parent's rectangle plus the anchored position.</summary>
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        RectTransform ParentRect => parentTransform as RectTransform;

        Vector2 ParentSize => ParentRect != null ? ParentRect.rect.size : Vector2.zero;

        /// <summary>The point in the parent's space the anchored position is measured from.</summary>
        Vector2 AnchorReference()
        {
            RectTransform parent = ParentRect;
            if (parent == null) return Vector2.zero;
            Rect p = parent.rect;
            Vector2 anchor = new Vector2(m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x, m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
            return new Vector2(p.x + p.width * anchor.x, p.y + p.height * anchor.y);
        }

        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize;
                Vector2 size = new Vector2((m_AnchorMax.x - m_AnchorMin.x) * parentSize.x + m_SizeDelta.x, (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorReference();
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = value; localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
        }

        public Vector2 anchorMin { get => m_AnchorMin; set => ChangeLayout(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => ChangeLayout(() => m_AnchorMax = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => ChangeLayout(() => m_SizeDelta = value); }
        public Vector2 pivot { get => m_Pivot; set => ChangeLayout(() => m_Pivot = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - m_SizeDelta * m_Pivot;
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta - offset;
                anchoredPosition = position + offset * (Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta + offset;
                anchoredPosition = position + offset * m_Pivot;
            }
        }

        /// <summary>Changing the rectangle keeps the anchored positions of this element and of everything under it, so
        /// their local positions follow the new rectangles, as in the engine.</summary>
        void ChangeLayout(Action change)
        {
            var kept = new List<(RectTransform rect, Vector2 anchored)>();
            Collect(this, kept);
            change();
            foreach (var (r, anchored) in kept) r.anchoredPosition = anchored;
        }

        static void Collect(RectTransform r, List<(RectTransform, Vector2)> kept)
        {
            kept.Add((r, r.anchoredPosition));
            foreach (Transform child in r.children)
                if (child is RectTransform rc) Collect(rc, kept);
        }

        internal void KeepAnchoredPositionWhile(Action change)
        {
            Vector2 anchored = anchoredPosition;
            change();
            anchoredPosition = anchored;
        }

        /// <summary>Positions are always computed from the current values, so there is nothing to bring up to date.</summary>
        public void ForceUpdateRectTransforms() { }
    }
}
