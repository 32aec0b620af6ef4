// Stand-in for UnityEngine's Canvas, CanvasGroup, CanvasRenderer and RectTransformUtility (the engine cannot be had here):
// nothing is drawn; a root screen-space canvas spans the screen (in pixels divided by its scale factor) at the start of
// every frame, so that world positions of its elements are screen pixels, as in the engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> canvases = new List<Canvas>();

        static Canvas() { Engine.FrameStarting += FitRootCanvases; }

        public Canvas() { lock (canvases) canvases.Add(this); }

        [SerializeField] RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f;
        [SerializeField] bool m_PixelPerfect;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] string m_SortingLayerName = "Default";

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; FitToScreen(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.0001f, value); FitToScreen(); } }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public float planeDistance { get => m_PlaneDistance; set => m_PlaneDistance = value; }
        public bool pixelPerfect { get => m_PixelPerfect; set => m_PixelPerfect = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }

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

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }

        /// <summary>Layouts are computed when read, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases() { }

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

        /// <summary>A root canvas in screen space covers the screen: centred on it, sized screen / scale factor, scaled by the
        /// scale factor.</summary>
        internal void FitToScreen()
        {
            if (destroyed || gameObject == null || !(transform is RectTransform rt) || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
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
        [SerializeField] bool m_Cull;

        public bool cull { get => m_Cull; set => m_Cull = value; }
        public bool cullTransparentMesh { get; set; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetAlpha(float alpha) => m_Color.a = alpha;
        public float GetAlpha() => m_Color.a;
    }

    public static class RectTransformUtility
    {
        /// <summary>The ray through a screen point: from the camera, or straight into an overlay canvas without one.</summary>
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = (rect.rotation * Vector3.back).normalized;
            float denominator = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            if (distance < 0f) return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint)) return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
