using UnityEngine;

namespace VelraVel.Common.Runtime.Gui.Layouts
{
    /// <summary>
    /// An entry of a ScrollingMenuLayout.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollingMenuItem : MonoBehaviour
    {
        [SerializeField] private bool _isSelectable = true;

        /// <summary>
        /// Inactive items are left out of the layout, so they cannot be selected either.
        /// </summary>
        public bool IsSelectable => _isSelectable && gameObject.activeSelf;
    }
}
