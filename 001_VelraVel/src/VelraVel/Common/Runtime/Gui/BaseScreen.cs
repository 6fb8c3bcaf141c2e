using UnityEngine;

namespace VelraVel.Common.Runtime.Gui
{
    /// <summary>
    /// A screen shown and hidden by activating its GameObject.
    /// </summary>
    public abstract class BaseScreen : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
            BeginTransitionIn();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs once the screen is active, so an override can fill it before it appears. Returns
        /// whether the screen is now visible, which it is not under an inactive parent.
        /// </summary>
        protected virtual bool BeginTransitionIn()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
