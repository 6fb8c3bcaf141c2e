/*
 * Resizes a horizontal content container once at startup so its width fits a row of equally wide
 * children plus padding and spacing; OnValidate and Reset fill its references in the editor.
 */
using UnityEngine;

namespace VelraVel.Common.Runtime.Gui.Layouts
{
    public class AdjustScrollView : MonoBehaviour
    {
        [SerializeField] private float _padding;
        [SerializeField] private float _spacing;
        [SerializeField, HideInInspector] private RectTransform _parent;
        [SerializeField] private RectTransform _contentContainer;


        private void OnValidate()
        {
            if (_contentContainer == null)
            {
                _contentContainer = GetComponent<RectTransform>();
            }

            if (_contentContainer != null)
            {
                _parent = _contentContainer.parent.GetComponent<RectTransform>();
            }
        }

        private void Reset()
        {
            OnValidate();
        }

        private void Awake()
        {
            float parentWidth = _parent.rect.width;

            // Needs at least one child, and every child is taken to be as wide as the first.
            int childCount = _contentContainer.childCount;
            float childWidth = _contentContainer.GetChild(0).GetComponent<RectTransform>().rect.width;

            float paddingConstraints = 2*_padding;
            float spacingConstraints = (childCount - 1)*_spacing;
            float childrenConstraints = childCount*childWidth;

            // With anchors stretched across the parent, sizeDelta adds to the parent's width, so
            // the parent width is subtracted: padding 20, spacing 10 and five 200-wide children in
            // an 800-wide parent give 40 + 40 + 1000 - 800 = 280.
            float contentWidth = paddingConstraints + spacingConstraints + childrenConstraints - parentWidth;

            _contentContainer.sizeDelta = new Vector2(contentWidth, _contentContainer.sizeDelta.y);
        }
    }
}
