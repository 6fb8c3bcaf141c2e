using UnityEngine;

namespace VelraVel.Common.Runtime.ExtensionMethods
{
    public static class RectTransformExtension
    {
        /// <summary>
        ///     Set the width of the rect, keeping its anchors: sizeDelta is what the width adds to the
        ///     part of the parent that the anchors span.
        /// </summary>
        public static void SetWidth(this RectTransform rectTransform, float width)
        {
            var anchoredWidth = 0f;
            var parent = rectTransform.parent as RectTransform;
            if (parent != null)
            {
                anchoredWidth = parent.rect.width * (rectTransform.anchorMax.x - rectTransform.anchorMin.x);
            }

            rectTransform.sizeDelta = new Vector2(width - anchoredWidth, rectTransform.sizeDelta.y);
        }
    }
}
