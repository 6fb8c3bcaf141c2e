/*
 * Drives a RectTransform's anchors so each of its edges sits on the facing edge of an assigned
 * sibling, with that edge turned into a fraction of the parent's size. It recomputes when enabled
 * and whenever its own rect dimensions change. It registers the anchor components it sets with a
 * DrivenRectTransformTracker so the editor treats them as driven, and disabling releases them and
 * requests a layout rebuild.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelraVel.Common.Runtime.Gui.Layouts
{
    [RequireComponent(typeof (RectTransform)), ExecuteInEditMode]
    public class AnchorToSiblings : UIBehaviour, ILayoutSelfController
    {
        [SerializeField] private RectTransform _leftSibling;
        [SerializeField] private RectTransform _rightSibling;
        [SerializeField] private RectTransform _topSibling;
        [SerializeField] private RectTransform _bottomSibling;
        private RectTransform _parentRectTransform;
        private RectTransform _rectTransform;
        private DrivenRectTransformTracker _rectTransformTracker;

        protected AnchorToSiblings()
        {
        }

        protected void SetDirty()
        {
            if (!IsActive())
            {
                return;
            }

            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive())
            {
                return;
            }

            // Releasing everything first means a side whose sibling was cleared stops being marked
            // as driven.
            _rectTransformTracker.Clear();

            Vector2 anchorMin = _rectTransform.anchorMin;
            Vector2 anchorMax = _rectTransform.anchorMax;
            float parentWidth = _parentRectTransform.rect.width;
            float parentHeight = _parentRectTransform.rect.height;

            DrivenTransformProperties drivenProperties = DrivenTransformProperties.None;

            // The left sibling's right edge as a parent fraction: anchorMax.x 0.25 with
            // offsetMax.x 50 in a 400-wide parent gives 0.25 + 50/400 = 0.375. A zero-size parent
            // skips the side instead of dividing by zero.
            if (_leftSibling != null && parentWidth != 0)
            {
                anchorMin.x = _leftSibling.anchorMax.x + _leftSibling.offsetMax.x/_parentRectTransform.rect.width;
                drivenProperties |= DrivenTransformProperties.AnchorMinX;
            }

            if (_rightSibling != null && parentWidth != 0)
            {
                anchorMax.x = _rightSibling.anchorMin.x + _rightSibling.offsetMin.x/_parentRectTransform.rect.width;
                drivenProperties |= DrivenTransformProperties.AnchorMaxX;
            }

            // Vertical sides mirror this: the top anchor takes the top sibling's bottom edge, and
            // the bottom anchor takes the bottom sibling's top edge.
            if (_topSibling != null && parentHeight != 0)
            {
                anchorMax.y = _topSibling.anchorMin.y + _topSibling.offsetMin.y/_parentRectTransform.rect.height;
                drivenProperties |= DrivenTransformProperties.AnchorMaxY;
            }

            if (_bottomSibling != null && parentHeight != 0)
            {
                anchorMin.y = _bottomSibling.anchorMax.y + _bottomSibling.offsetMax.y/_parentRectTransform.rect.height;
                drivenProperties |= DrivenTransformProperties.AnchorMinY;
            }

            _rectTransformTracker.Add(this, _rectTransform, drivenProperties);

            // Results are clamped to 0..1, so a sibling edge beyond the parent pins the anchor at
            // the parent's edge.
            _rectTransform.anchorMin = new Vector2(Mathf.Clamp01(anchorMin.x), Mathf.Clamp01(anchorMin.y));
            _rectTransform.anchorMax = new Vector2(Mathf.Clamp01(anchorMax.x), Mathf.Clamp01(anchorMax.y));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            if (_parentRectTransform == null)
            {
                _parentRectTransform = _rectTransform.parent.GetComponent<RectTransform>();
            }

            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            UpdateRect();
        }

        protected override void OnDisable()
        {
            _rectTransformTracker.Clear();
            // Marking the rect for rebuild lets the layout system recompute now that the anchors
            // are no longer driven.
            LayoutRebuilder.MarkLayoutForRebuild(_rectTransform);
            base.OnDisable();
        }

        public void SetLayoutHorizontal()
        {
        }

        public void SetLayoutVertical()
        {
        }
    }
}
