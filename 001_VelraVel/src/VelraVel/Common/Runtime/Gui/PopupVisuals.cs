/*
 * Shows and hides one popup and tracks the state in IsShowing. It uses an Animator bool when there
 * is one; otherwise it switches its CanvasGroup's alpha, interactivity and raycast blocking. It
 * exposes its texts and buttons, which OnValidate finds by fixed child paths when they are not
 * assigned, and offers chainable setters for texts and extra button listeners.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelraVel.Common.Runtime.Gui
{
    [RequireComponent(typeof (CanvasGroup))]
    public class PopupVisuals : MonoBehaviour
    {
        [SerializeField] private TextField _titleText;
        [SerializeField] private TextField _messageText;
        [SerializeField] private Button _acceptButton;
        [SerializeField] private Button _rejectButton;
        [SerializeField] private Button _backgroundButton;

        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// Name of the Animator bool parameter that is set true on Show and false on Hide.
        /// </summary>
        [SerializeField] private string _showAnimatorBool;
        [SerializeField] private Animator _animator;


        /// <summary>
        /// PopupManager reuses an instance only while this is false.
        /// </summary>
        public bool IsShowing { get; private set; }

        public TextField TitleText => _titleText;
        public TextField MessageText => _messageText;

        /// <summary>
        /// Looks up the child named Text under the accept button on every read; the reject button
        /// text works the same way.
        /// </summary>
        public TextField AcceptButtonText
        {
            get { return TextField.GetTextFieldComponent(_acceptButton.transform.FindChild("Text").gameObject); }
        }

        public TextField RejectButtonText
        {
            get { return TextField.GetTextFieldComponent(_rejectButton.transform.FindChild("Text").gameObject); }
        }

        public Button AcceptButton => _acceptButton;
        public Button RejectButton => _rejectButton;
        public Button BackgroundButton => _backgroundButton;

        private void Reset()
        {
            OnValidate();
        }

        /// <summary>
        /// Only empty references are filled, so anything assigned in the Inspector is kept; a
        /// missing path leaves the field null.
        /// </summary>
        private void OnValidate()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
            }

            if (_titleText == null)
            {
                Transform titleTextTransform = transform.FindChild("Container/Header/Title");
                if (titleTextTransform != null)
                {
                    _titleText = TextField.GetTextFieldComponent(titleTextTransform.gameObject);
                }
            }

            if (_messageText == null)
            {
                Transform messageTextTransform = transform.FindChild("Container/Body/Message");
                if (messageTextTransform != null)
                {
                    _messageText = TextField.GetTextFieldComponent(messageTextTransform.gameObject);
                }
            }

            if (_acceptButton == null)
            {
                Transform acceptButtonTransform = transform.FindChild("Container/Accept Button");
                if (acceptButtonTransform != null)
                {
                    _acceptButton = acceptButtonTransform.GetComponent<Button>();
                }
            }

            if (_rejectButton == null)
            {
                Transform rejectButtonTransform = transform.FindChild("Container/Reject Button");
                if (rejectButtonTransform != null)
                {
                    _rejectButton = rejectButtonTransform.GetComponent<Button>();
                }
            }

            if (_backgroundButton == null)
            {
                // Unlike the other parts, the background button is expected directly under the
                // popup root, not under Container.
                Transform backgroundButtonTransform = transform.FindChild("Background Reject Button");
                if (backgroundButtonTransform != null)
                {
                    _backgroundButton = backgroundButtonTransform.GetComponent<Button>();
                }
            }
        }

        /// <summary>
        /// With an Animator, only the bool is set and the CanvasGroup is left untouched.
        /// </summary>
        public void Show()
        {
            IsShowing = true;
            if (_animator != null)
            {
                _animator.SetBool(_showAnimatorBool, true);
            }
            else
            {
                _canvasGroup.alpha = 1;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
        }

        public void Show(float delay)
        {
            Show();
            // Hands Run.Coroutine a WaitForSecondsRealtime, which counts unscaled time, together
            // with Hide.
            Run.Coroutine(new WaitForSecondsRealtime(delay), Hide, null);
        }

        public void Hide()
        {
            IsShowing = false;
            if (_animator != null)
            {
                _animator.SetBool(_showAnimatorBool, false);
            }
            else
            {
                _canvasGroup.alpha = 0;
                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Setters return this so calls chain, as in SetTitle(a).SetMessage(b).Show().
        /// </summary>
        public PopupVisuals SetTitle(string title)
        {
            TitleText.text = title;
            return this;
        }

        public PopupVisuals SetMessage(string message)
        {
            MessageText.text = message;
            return this;
        }

        public PopupVisuals SetAcceptButtonText(string text)
        {
            AcceptButtonText.text = text;
            return this;
        }

        public PopupVisuals SetRejectButtonText(string text)
        {
            RejectButtonText.text = text;
            return this;
        }

        /// <summary>
        /// Adds to the existing listeners and does not replace them, so the hide-and-callback
        /// listener from PopupManager still runs; a null callback is ignored. PopupManager's next
        /// reuse of this instance removes listeners added here.
        /// </summary>
        public PopupVisuals SetAcceptButtonCallback(UnityAction callback)
        {
            if (callback == null)
            {
                return this;
            }

            AcceptButton.onClick.AddListener(callback);
            return this;
        }

        /// <summary>
        /// Same rule as the accept callback, applied to the reject button.
        /// </summary>
        public PopupVisuals SetRejectButtonCallback(UnityAction callback)
        {
            if (callback == null)
            {
                return this;
            }

            RejectButton.onClick.AddListener(callback);
            return this;
        }

        /// <summary>
        /// Same rule for the background button, which PopupManager already wires to reject.
        /// </summary>
        public PopupVisuals SetBackgroundButtonCallback(UnityAction callback)
        {
            if (callback == null)
            {
                return this;
            }

            BackgroundButton.onClick.AddListener(callback);
            return this;
        }
    }
}
