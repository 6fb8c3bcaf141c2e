// Stand-in for Unity UI (UnityEngine.UI): Selectable, Button, Toggle, ToggleGroup and ScrollRect.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] bool m_Interactable = true;
        public Transition transition = Transition.ColorTint;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>Interactable, and no enclosing CanvasGroup (up to one that ignores its parents) turns interaction off.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allows(transform, g => g.interactable);
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get => m_Group;
            set { if (m_Group != null) m_Group.Unregister(this); m_Group = value; if (IsActive()) Join(); }
        }

        /// <summary>Setting raises onValueChanged when it changes; turning on switches off the others of the group; the last one of a group that may not be all off stays on.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (!value && m_IsOn && GroupActive && !m_Group.allowSwitchOff && !m_Group.AnyOtherOn(this)) return;
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value && GroupActive) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }

        bool GroupActive => m_Group != null && m_Group.isActiveAndEnabled && IsActive();

        void Join()
        {
            if (m_Group == null) return;
            m_Group.Register(this);
            if (m_IsOn && GroupActive) m_Group.NotifyToggleOn(this);
        }

        protected override void OnEnable() { base.OnEnable(); Join(); }
        protected override void OnDisable() { if (m_Group != null) m_Group.Unregister(this); base.OnDisable(); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>
    /// Unlike Unity's ToggleGroup, which switches a toggle on when the group becomes active with
    /// none on and allowSwitchOff unset, nothing here turns a toggle on by itself.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
        [NonSerialized] List<Toggle> _list;
        List<Toggle> _toggles => _list ??= new List<Toggle>();

        internal void Register(Toggle t) { if (!_toggles.Contains(t)) _toggles.Add(t); }
        internal void Unregister(Toggle t) => _toggles.Remove(t);
        internal bool AnyOtherOn(Toggle t) => _toggles.Exists(o => o != t && o != null && o.isOn);
        /// <summary>
        /// No membership check is made here, whereas Unity's NotifyToggleOn throws an
        /// ArgumentException when the toggle is not in the group.
        /// </summary>
        public void NotifyToggleOn(Toggle on)
        {
            foreach (var t in _toggles.ToArray())
                if (t != on && t != null && t.isOn) t.isOn = false;
        }
    }

    /// <summary>Scrolls its content inside the viewport: drags and normalized positions move the content's anchoredPosition.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IDragHandler
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        RectTransform View => viewport != null ? viewport : transform as RectTransform;

        public float horizontalNormalizedPosition { get => GetNormalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);

        static float Ax(Vector2 v, int axis) => axis == 0 ? v.x : v.y;

        /// <summary>The content's lower edge in the viewport's space, and the part of the content that does not fit (content size minus viewport size).</summary>
        bool Measure(int axis, out float contentMin, out float viewMin, out float hidden)
        {
            contentMin = viewMin = hidden = 0;
            var v = View;
            if (content == null || v == null) return false;
            contentMin = Ax(content.position - v.position, axis) + Ax(content.rect.min, axis);
            viewMin = Ax(v.rect.min, axis);
            hidden = Ax(content.rect.size, axis) - Ax(v.rect.size, axis);
            return true;
        }

        float GetNormalized(int axis)
        {
            if (!Measure(axis, out var cMin, out var vMin, out var hidden)) return 0;
            if (Mathf.Abs(hidden) < 1e-4f) return vMin > cMin ? 1 : 0;
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            if (!Measure(axis, out var cMin, out var vMin, out var hidden)) return;
            float d = vMin - value * hidden - cMin;
            if (Mathf.Abs(d) < 1e-5f) return;
            Move(axis == 0 ? new Vector2(d, 0) : new Vector2(0, d));
        }

        void Move(Vector2 d)
        {
            content.anchoredPosition += d;
            // Raised at once on every move here, whereas Unity's ScrollRect raises onValueChanged
            // during its late update when the content position has changed.
            onValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>
        /// Moves the content by the raw event delta, with no clamping, elasticity or inertia (the
        /// inertia field is never read). Unity's ScrollRect instead tracks the pointer in the
        /// viewport's space from the drag's start and keeps the content within bounds according to
        /// its movement type.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null || !IsActive()) return;
            var d = new Vector2(horizontal ? eventData.delta.x : 0, vertical ? eventData.delta.y : 0);
            if (d != Vector2.zero) Move(d);
        }
    }
}
