// Stand-in for UnityEngine's Canvas, CanvasGroup and CanvasRenderer (the engine cannot be had here):
// nothing is drawn; a root canvas spans the screen (in pixels divided by its scale factor) at the start of
// every frame, so that world positions of its elements are screen pixels, as in the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> canvases = new List<Canvas>();

        static Canvas() { Engine.FrameStarting += FitRootCanvases; }

        public Canvas() { lock (canvases) canvases.Add(this); }

        [SerializeField] float m_ScaleFactor = 1f;

        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.0001f, value); FitToScreen(); } }

        /// <summary>No canvas above it in the hierarchy.</summary>
        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        static void FitRootCanvases()
        {
            List<Canvas> live;
            lock (canvases)
            {
                canvases.RemoveAll(c => c.destroyed);
                live = new List<Canvas>(canvases);
            }
            foreach (Canvas c in live) c.FitToScreen();
        }

        /// <summary>A root canvas covers the screen: centred on it, sized screen / scale factor, scaled by the
        /// scale factor.</summary>
        internal void FitToScreen()
        {
            if (destroyed || gameObject == null || !(transform is RectTransform rt) || !isRootCanvas) return;
            if (rt.parent != null) return;
            float w = Screen.width, h = Screen.height;
            Vector2 size = new Vector2(w / m_ScaleFactor, h / m_ScaleFactor), half = new Vector2(0.5f, 0.5f);
            if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
            if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
            if (rt.pivot != half) rt.pivot = half;
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            Vector3 scale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor), centre = new Vector3(w / 2f, h / 2f, 0f);
            if (rt.localScale != scale) rt.localScale = scale;
            if (rt.localRotation != Quaternion.identity) rt.localRotation = Quaternion.identity;
            if (rt.localPosition != centre) rt.localPosition = centre;
        }
    }

    /// <summary>Alpha, interactability and raycast blocking for a UI element and everything under it.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        /// <summary>The alpha of this group times those of the groups above it (up to one that ignores its parents).</summary>
        internal static float EffectiveAlpha(GameObject go)
        {
            float alpha = 1f;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group == null || !group.enabled) continue;
                alpha *= group.m_Alpha;
                if (group.m_IgnoreParentGroups) break;
            }
            return alpha;
        }
    }

    /// <summary>What the renderer of a UI graphic holds: the colour and alpha it is drawn with (cross-fades change these).</summary>
    public sealed class CanvasRenderer : Component
    {
        [SerializeField] Color m_Color = Color.white;

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
    }
}
