/*
 * Abstract base for scroll content that registers with Unity's layout system as a layout group but
 * does nothing in the layout callbacks. Subclasses supply the layout axis, anchor updates and
 * post-drag handling.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (RectTransform))]
public abstract class BaseScrollRectContent : MonoBehaviour, ILayoutController, ILayoutGroup
{
    [SerializeField, HideInInspector] protected RectTransform _rectTransform;


    public abstract int LayoutAxis { get; }
    public Vector2 AnchoredPosition { get { return RectTransform.anchoredPosition; } }
    /// <summary>
    /// Fills the serialized cache lazily so later reads skip GetComponent.
    /// </summary>
    public RectTransform RectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }


    public abstract void UpdateAnchorPosition(float position);
    public abstract void UpdateAfterDrag();


    public virtual void SetLayoutHorizontal()
    {
    }

    public virtual void SetLayoutVertical()
    {
    }

    public virtual void CalculateLayoutInputVertical()
    {
    }
}
