// Stand-in for the Unity UI event system (UnityEngine.EventSystems): UIBehaviour, event data and handler interfaces.
using System;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the engine messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => isActiveAndEnabled;

        internal void SendDimensionsChanged()
        {
            try { OnRectTransformDimensionsChange(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>
    /// Only delta is carried here; Unity's PointerEventData is built from an EventSystem and also
    /// carries position, button and press data.
    /// </summary>
    public class PointerEventData
    {
        public Vector2 delta;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
