/*
 * Drives an analog axis from an on-screen button. While the pointer is held, Value ramps toward 1
 * or -1 at the digital axis sensitivity. When released, it ramps back toward 0 at the digital axis
 * gravity. It registers with GameInputManager on enable. TouchInputController then sums Value for
 * each element id into the touch controller.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

public class RewiredAxisButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    [SerializeField]
    private int _elementId;
    [SerializeField]
    private AxisRange _axisRange;
    private bool _isPressed;
    private float _value;
    private float _axisGravity;
    private float _axisSensitivity;

    public int ElementId { get {return this._elementId; } }
    public AxisRange AxisRange { get { return this._axisRange; } }
    /// <summary>
    /// Clamping keeps a Positive button in [0,1] and a Negative one in [-1,0]. For example,
    /// sensitivity 3 and a 0.1 s step add 0.3 per update, reaching 1 on the fourth. Any other range
    /// throws here.
    /// </summary>
    public float Value {
        get { return this._value; }
        private set {
            switch (this._axisRange) {
                case AxisRange.Positive:
                    this._value = Mathf.Clamp(value, 0f, 1f);
                    break;
                case AxisRange.Negative:
                    this._value = Mathf.Clamp(value, -1f, 0f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void OnEnable() {
        SingletonMonoBehaviour<GameInputManager>.Instance.AddAxisButton(this);
        // The rates come from input behavior 0 of player 0. They are read only on enable, so later
        // changes apply after re-enabling.
        InputBehavior mappingInputBehavior = ReInput.mapping.GetInputBehavior(0, 0);
        this._axisGravity = mappingInputBehavior.digitalAxisGravity;
        this._axisSensitivity = mappingInputBehavior.digitalAxisSensitivity;
        ReInput.InputSourceUpdateEvent += this.ReInputOnInputSourceUpdateEvent;
    }

    private void OnDisable() {
        if (SingletonMonoBehaviour<GameInputManager>.Instance != null)
            SingletonMonoBehaviour<GameInputManager>.Instance.RemoveAxisButton(this);

        ReInput.InputSourceUpdateEvent -= this.ReInputOnInputSourceUpdateEvent;
    }

    private void ReInputOnInputSourceUpdateEvent() {
        if (this._isPressed) {
            if (this._axisRange == AxisRange.Positive) {
                // Unscaled delta time keeps the ramp running while Time.timeScale is 0, as during
                // tutorial pauses.
                this.Value += this._axisSensitivity * ReInput.time.unscaledDeltaTime;
            }
            else if (this._axisRange == AxisRange.Negative) {
                this.Value -= this._axisSensitivity * ReInput.time.unscaledDeltaTime;
            }
        }
        else {
            // On release the value falls back toward zero, and the clamp stops it at 0 rather than
            // crossing sign.
            if (this._axisRange == AxisRange.Positive)
                this.Value -= this._axisGravity * ReInput.time.unscaledDeltaTime;

            else if (this._axisRange == AxisRange.Negative)
                this.Value += this._axisGravity * ReInput.time.unscaledDeltaTime;
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        this._isPressed = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        this._isPressed = false;
    }
}
