using System.Collections.Generic;
using VelraVel.Common.Runtime.ExtensionMethods;
using UnityEngine;

namespace VelraVel.Common.Runtime.Gui.Layouts
{
    /// <summary>
    /// Scroll view content that lays its child items out in a row and scrolls so that the selected
    /// item sits in the middle of the viewport (the content's parent).
    /// </summary>
    public class ScrollingMenuLayout : BaseScrollRectContent
    {
        [SerializeField] private float _spacing;

        private ScrollingMenuItem _selectedItem;

        public override int LayoutAxis => 0;

        public List<ScrollingMenuItem> Items
        {
            get
            {
                var items = new List<ScrollingMenuItem>();
                foreach (Transform child in transform)
                {
                    var item = child.GetComponent<ScrollingMenuItem>();
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }

                return items;
            }
        }

        private void OnEnable()
        {
            SetLayoutHorizontal();
        }

        /// <summary>
        /// Places the active items from the left edge, _spacing apart, sizes the content to fit
        /// them, and keeps the selected item centred.
        /// </summary>
        public override void SetLayoutHorizontal()
        {
            var x = 0f;
            foreach (var item in Items)
            {
                if (!item.gameObject.activeSelf)
                {
                    continue;
                }

                var itemTransform = (RectTransform) item.transform;
                var width = itemTransform.rect.width;
                itemTransform.anchorMin = itemTransform.anchorMax = new Vector2(0f, 0.5f);
                itemTransform.anchoredPosition = new Vector2(x + width * itemTransform.pivot.x, 0f);
                x += width + _spacing;
            }

            RectTransform.SetWidth(Mathf.Max(0f, x - _spacing));

            if (_selectedItem != null)
            {
                SelectItem(_selectedItem);
            }
        }

        public override void UpdateAnchorPosition(float position)
        {
            RectTransform.anchoredPosition = new Vector2(position, RectTransform.anchoredPosition.y);
        }

        /// <summary>
        /// Snaps to the selectable item nearest to the middle of the viewport.
        /// </summary>
        public override void UpdateAfterDrag()
        {
            ScrollingMenuItem nearest = null;
            var nearestDistance = float.PositiveInfinity;
            foreach (var item in Items)
            {
                if (!item.IsSelectable)
                {
                    continue;
                }

                var distance = Mathf.Abs(DistanceToViewportCentre(item));
                if (distance < nearestDistance)
                {
                    nearest = item;
                    nearestDistance = distance;
                }
            }

            if (nearest != null)
            {
                SelectItem(nearest);
            }
        }

        public void SelectItem(ScrollingMenuItem item)
        {
            _selectedItem = item;
            UpdateAnchorPosition(AnchoredPosition.x + DistanceToViewportCentre(item));
        }

        /// <summary>
        /// How far the content must move right to bring the item's centre to the viewport's centre.
        /// </summary>
        private float DistanceToViewportCentre(ScrollingMenuItem item)
        {
            var viewportWidth = ((RectTransform) transform.parent).rect.width;
            var contentLeft = CentreInParent(RectTransform, viewportWidth) - RectTransform.rect.width / 2f;
            var itemCentre = contentLeft + CentreInParent((RectTransform) item.transform, RectTransform.rect.width);

            return viewportWidth / 2f - itemCentre;
        }

        /// <summary>
        /// X of the rect's centre measured from its parent's left edge.
        /// </summary>
        private static float CentreInParent(RectTransform rectTransform, float parentWidth)
        {
            return parentWidth * Mathf.Lerp(rectTransform.anchorMin.x, rectTransform.anchorMax.x, rectTransform.pivot.x)
                   + rectTransform.anchoredPosition.x + (0.5f - rectTransform.pivot.x) * rectTransform.rect.width;
        }
    }
}
