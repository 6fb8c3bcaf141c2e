// Stand-in for Unity UI layout (UnityEngine.UI): layout interfaces, LayoutGroup, GridLayoutGroup, AspectRatioFitter, LayoutRebuilder; RectOffset.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public int horizontal => left + right;
    }
}

namespace UnityEngine.UI
{
    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }

    /// <summary>Places its active child RectTransforms; lays out again when enabled, resized or rebuilt.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        public RectOffset padding => m_Padding;
        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren
        {
            get
            {
                var l = new List<RectTransform>();
                foreach (Transform t in transform) if (t is RectTransform rt && t.gameObject.activeSelf) l.Add(rt);
                return l;
            }
        }

        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
        protected override void OnEnable() { base.OnEnable(); SetDirty(); }
        protected override void OnRectTransformDimensionsChange() => SetDirty();
        /// <summary>
        /// Lays out this group at once, and only this group; Unity's LayoutGroup instead marks the
        /// layout for a rebuild that runs later in the canvas update.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive()) return;
            SetLayoutHorizontal();
            SetLayoutVertical();
        }
    }

    /// <summary>Cells of cellSize from the upper-left corner, row by row, after the padding.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100), m_Spacing;
        public Vector2 cellSize => m_CellSize;
        public Vector2 spacing => m_Spacing;

        public override void SetLayoutHorizontal() => Arrange();
        public override void SetLayoutVertical() => Arrange();

        void Arrange()
        {
            var kids = rectChildren;
            int n = kids.Count;
            if (n == 0) return;
            // As with Unity's flexible constraint, the column count follows the width. Start
            // corner, start axis, child alignment and the fixed-count constraints are not applied,
            // so cells always fill rows from the upper left.
            int cols = Math.Max(1, Mathf.FloorToInt((rectTransform.rect.width - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
            for (int i = 0; i < n; i++)
            {
                var c = kids[i];
                int col = i % cols, row = i / cols;
                c.anchorMin = c.anchorMax = new Vector2(0, 1);
                c.sizeDelta = m_CellSize;
                c.anchoredPosition = new Vector2(
                    m_Padding.left + col * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * c.pivot.x,
                    -(m_Padding.top + row * (m_CellSize.y + m_Spacing.y)) - m_CellSize.y * (1 - c.pivot.y));
            }
        }
    }

    /// <summary>Keeps the rect at aspectRatio (width / height) in the chosen mode.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Only two modes exist here, unlike Unity's AspectMode, which also has
        /// WidthControlsHeight, FitInParent and EnvelopeParent.
        /// </summary>
        public enum AspectMode { None, HeightControlsWidth }
        [SerializeField] AspectMode m_AspectMode;
        [SerializeField] float m_AspectRatio = 1;
        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; Fit(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; Fit(); } }

        protected override void OnEnable() { base.OnEnable(); Fit(); }
        protected override void OnRectTransformDimensionsChange() => Fit();
        public void SetLayoutHorizontal() { }
        public void SetLayoutVertical() { }

        void Fit()
        {
            if (!IsActive() || !(transform is RectTransform rt) || m_AspectRatio <= 0) return;
            var r = rt.rect;
            if (m_AspectMode == AspectMode.HeightControlsWidth) rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, r.height * m_AspectRatio);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Horizontal then vertical pass over the enabled ILayoutController components of the rect and its active children.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            Pass(layoutRoot, true);
            Pass(layoutRoot, false);
        }

        /// <summary>Rebuilds from the outermost enclosing layout group.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null) return;
            var root = rect;
            while (root.parent is RectTransform p && Array.Exists(p.GetComponents<ILayoutGroup>(), g => g is Behaviour b && b.isActiveAndEnabled)) root = p;
            ForceRebuildLayoutImmediate(root);
        }

        static void Pass(Transform t, bool horizontal)
        {
            if (!t.gameObject.activeInHierarchy) return;
            // Only the SetLayout calls run here. Unity's rebuild also computes ILayoutElement
            // sizes before each axis pass and calls self controllers before layout groups.
            foreach (var c in t.GetComponents<ILayoutController>())
                if (c is Behaviour b && b.isActiveAndEnabled) { if (horizontal) c.SetLayoutHorizontal(); else c.SetLayoutVertical(); }
            foreach (Transform ch in t) Pass(ch, horizontal);
        }
    }
}
