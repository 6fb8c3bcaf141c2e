// Stand-in for the Unity engine (UnityEngine): RectTransform, Canvas, CanvasGroup and the driven-properties tracker.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>A Transform placed by anchors in its parent's rect; anchoredPosition is what is stored, localPosition follows from it.</summary>
    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_AnchorMin = Half, m_AnchorMax = Half, m_Pivot = Half, m_SizeDelta = new Vector2(100, 100), m_AnchoredPosition;
        [NonSerialized] Vector2 _lastSize = new Vector2(float.NaN, float.NaN);
        static Vector2 Half => new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set { m_AnchorMin = value; Changed(); } }
        public Vector2 anchorMax { get => m_AnchorMax; set { m_AnchorMax = value; Changed(); } }
        public Vector2 pivot { get => m_Pivot; set { m_Pivot = value; Changed(); } }
        public Vector2 sizeDelta { get => m_SizeDelta; set { m_SizeDelta = value; Changed(); } }
        public Vector2 anchoredPosition { get => m_AnchoredPosition; set { m_AnchoredPosition = value; Changed(); } }

        /// <summary>Lower-left corner relative to the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => m_AnchoredPosition - m_SizeDelta * m_Pivot;
            set { var d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += d * (Vector2.one - m_Pivot); Changed(); }
        }
        /// <summary>Upper-right corner relative to the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => m_AnchoredPosition + m_SizeDelta * (Vector2.one - m_Pivot);
            set { var d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += d * m_Pivot; Changed(); }
        }

        internal Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>The rect in local space (pivot at the origin): the parent's size between the anchors plus sizeDelta; a root screen-space canvas spans the screen.</summary>
        public Rect rect
        {
            get
            {
                var c = _go != null ? _go.GetComponent<Canvas>() : null;
                Vector2 size = c != null && c.renderMode != RenderMode.WorldSpace && c.isRootCanvas
                    ? new Vector2(Screen.width, Screen.height)
                    : ParentRect.size * (m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The point in the parent's space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference()
        {
            var pr = ParentRect;
            var a = m_AnchorMin + (m_AnchorMax - m_AnchorMin) * m_Pivot;
            return pr.position + pr.size * a;
        }

        public override Vector3 localPosition
        {
            get { var r = AnchorReference(); return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, base.localPosition.z); }
            set { var r = AnchorReference(); m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); base.localPosition = value; }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var p = ParentRect.size * (m_AnchorMax - m_AnchorMin);
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - p.x; else m_SizeDelta.y = size - p.y;
            Changed();
        }

        protected override void Changed() => CheckDimensions();

        /// <summary>Sends OnRectTransformDimensionsChange to this object's enabled UI behaviours when its size changed, then checks the children.</summary>
        void CheckDimensions()
        {
            if (_go == null) return;
            var s = rect.size;
            if (s == _lastSize) return;
            _lastSize = s;
            foreach (var b in _go.GetComponents<UIBehaviour>())
                if (b._onEnabled && b.isActiveAndEnabled) b.SendDimensionsChanged();
            foreach (var ch in _children.ToArray()) (ch as RectTransform)?.CheckDimensions();
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder, targetDisplay;
        public int renderOrder => sortingOrder;
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>(true) == null;
    }

    /// <summary>Fades and gates input for its subtree (Selectable and the host's clicks read it).</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;

        /// <summary>No enclosing enabled group (up to one that ignores its parents) has the flag off.</summary>
        internal static bool Allows(Transform t, Func<CanvasGroup, bool> flag)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!flag(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }

    [Flags]
    public enum DrivenTransformProperties { None = 0, AnchorMinX = 1 << 1, AnchorMinY = 1 << 2, AnchorMaxX = 1 << 3, AnchorMaxY = 1 << 4 }

    /// <summary>Records which properties a component drives (the editor locks them; nothing to do at run time).</summary>
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
