// Stand-in for UnityEngine.UI's layout system (the engine cannot be had here): the base of the layout groups and
// LayoutRebuilder. A rebuild runs the engine's passes (sizes bottom-up, then positions top-down) on the layout groups;
// it needs no rendering. Dirty layouts are rebuilt at the end of each frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    /// <summary>Base of the layout groups.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [NonSerialized] protected DrivenRectTransformTracker m_Tracker;

        protected RectTransform rectTransform => transform as RectTransform;

        public abstract void CalculateLayoutInputHorizontal();
        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            m_Tracker.Clear();
            SetDirty();
            base.OnDisable();
        }

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    /// <summary>Runs layout passes: immediately when asked, and for the layouts marked dirty at the end of each frame.</summary>
    public static class LayoutRebuilder
    {
        static readonly List<RectTransform> dirty = new List<RectTransform>();

        static LayoutRebuilder()
        {
            Engine.FrameEnded += RebuildDirty;
            Engine.Resetting += () => dirty.Clear();
        }

        static bool Enabled(Component c) => !(c is Behaviour b) || b.isActiveAndEnabled;

        static bool IsLayoutGroup(Transform t) => t != null && t.GetComponents<ILayoutGroup>().Any(g => Enabled((Component)g));

        /// <summary>Marks the outermost layout group above the element (or the element itself) for a rebuild at the end of the frame.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            RectTransform root = rect;
            for (Transform parent = rect.parent; IsLayoutGroup(parent) && parent is RectTransform pr; parent = parent.parent) root = pr;
            if (!dirty.Contains(root)) dirty.Add(root);
        }

        static void RebuildDirty()
        {
            var roots = dirty.ToList();
            dirty.Clear();
            foreach (RectTransform root in roots)
                if (root != null && root.gameObject.activeInHierarchy) ForceRebuildLayoutImmediate(root);
        }

        /// <summary>Widths first then heights: each pass computes sizes from the leaves up, then sets them from the root down.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Calculate(layoutRoot, e => e.CalculateLayoutInputHorizontal());
            Control(layoutRoot, c => c.SetLayoutHorizontal());
            Calculate(layoutRoot, e => e.CalculateLayoutInputVertical());
            Control(layoutRoot, c => c.SetLayoutVertical());
        }

        static bool TakesPart(Transform t) => t.GetComponent<ILayoutElement>() != null || t.GetComponent<ILayoutGroup>() != null || t.GetComponent<Graphic>() != null || t.GetComponent<ILayoutController>() != null;

        static void Calculate(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            List<ILayoutElement> elements = rect.GetComponents<ILayoutElement>().Where(e => Enabled((Component)e)).ToList();
            if (elements.Count == 0 && !TakesPart(rect) && rect.GetComponent<ILayoutGroup>() == null) return;
            foreach (Transform child in rect) if (child is RectTransform rc && TakesPart(rc)) Calculate(rc, action);
            foreach (ILayoutElement e in elements) action(e);
        }

        static void Control(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy) return;
            List<ILayoutController> controllers = rect.GetComponents<ILayoutController>().Where(c => Enabled((Component)c)).ToList();
            foreach (ILayoutController c in controllers) action(c);
            foreach (Transform child in rect) if (child is RectTransform rc && TakesPart(rc)) Control(rc, action);
        }
    }
}
