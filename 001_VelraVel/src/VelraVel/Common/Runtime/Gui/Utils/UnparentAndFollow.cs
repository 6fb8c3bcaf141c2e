/*
 * Detaches the object from its parent at Start, keeping its world position, then each frame
 * follows only the former parent's position, not its rotation or scale. A parent must exist when
 * Start runs.
 */
using UnityEngine;

namespace VelraVel.Common.Runtime.Gui.Utils
{
    public class UnparentAndFollow : MonoBehaviour
    {
        private Vector3 _offset;

        private Transform _parent;

        private void Start()
        {
            _parent = transform.parent;
            // Example: a parent at (10,0,0) and this object at (12,0,0) give an offset of
            // (-2,0,0), so Update keeps the object 2 units beyond the parent on x.
            _offset = _parent.position - transform.position;
            var rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                rectTransform.SetParent(null, true);
            }
            else
            {
                transform.parent = null;
            }
        }

        private void Update()
        {
            transform.position = _parent.position - _offset;
        }
    }
}
