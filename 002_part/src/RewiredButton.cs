/*
 * Reports the pressed state of a button for one Rewired element id and can tint a graphic while
 * pressed. TouchInputController reads IsPressed from every registered button that shares an id.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class RewiredButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField]
    private int _elementId;
    [SerializeField]
    private bool _colorTransitionEnabled;
    [SerializeField]
    private Graphic _targetGraphic;
    [SerializeField]
    private Color _pressedStateColor = Color.white;
    private Color _normalStateColor;
    private RectTransform _rectTransform;

    public bool IsPressed { get; private set; }
    public int ElementId { get {return this._elementId; } }

    private void OnEnable() {
        // The restore color is read from the graphic on each enable. A color set elsewhere while
        // this is disabled becomes the color restored on release.
        if (this._colorTransitionEnabled && this._targetGraphic != null)
            this._normalStateColor = this._targetGraphic.color;

        SingletonMonoBehaviour<GameInputManager>.Instance.AddButton(this);
        this._rectTransform = this.GetComponent<RectTransform>();
    }

    private void OnDisable() {
        if (SingletonMonoBehaviour<GameInputManager>.Instance != null)
            SingletonMonoBehaviour<GameInputManager>.Instance.RemoveButton(this);
    }

    public void OnPointerDown(PointerEventData eventData) {
        this.IsPressed = true;
        if (this._colorTransitionEnabled && this._targetGraphic != null)
            this._targetGraphic.color = this._pressedStateColor;
    }

    /// <summary>
    /// Release clears the flag and puts back the color captured at enable.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData) {
        this.IsPressed = false;
        if (this._colorTransitionEnabled && this._targetGraphic != null)
            this._targetGraphic.color = this._normalStateColor;
    }
}
