/*
 * Feeds the Rewired custom controller tagged for touch from registered on-screen buttons, and
 * optionally from the accelerometer, on each Rewired input source update. Axis buttons are grouped
 * by element id and their values summed. Plain buttons are grouped the same way and OR-ed.
 * Registrations arrive through GameInputManager as buttons enable and disable.
 */
using System.Collections.Generic;
using System.Linq;
using VelraVel.Common.Runtime.Utils;
using Rewired;
using UnityEngine;

public class TouchInputController : MonoBehaviour {
    private bool _isUsingGyro;
    private CustomController _customController;
    private Dictionary<int, List<RewiredAxisButton>> _axisButtons;
    private Dictionary<int, List<RewiredButton>> _buttons;

    private void OnEnable() {
        // Gyro input is used only on mobile and only when the stored preference equals 1.
        this._isUsingGyro = Application.isMobilePlatform && PlayerPrefs.GetInt("use-gyro", 0) == 1;
        this._customController = ReInput.players.GetPlayer(0).controllers.GetControllerWithTag<CustomController>("touch-controller");
        ReInput.InputSourceUpdateEvent += this.ReInputOnInputSourceUpdateEvent;

    }

    /// <summary>
    /// Disabling drops every registration. Buttons that stay enabled are not added back until their
    /// own OnEnable runs again.
    /// </summary>
    private void OnDisable() {
        if (this._axisButtons != null) {
            this._axisButtons.Clear();
            this._axisButtons = null;
        }

        if (this._buttons != null) {
            this._buttons.Clear();
            this._buttons = null;
        }

        ReInput.InputSourceUpdateEvent -= this.ReInputOnInputSourceUpdateEvent;
    }

    private void ReInputOnInputSourceUpdateEvent() {
        // Element id 1 is written first, so an axis button group that also uses id 1 overwrites it
        // in the same update.
        if (this._isUsingGyro) {
            // Update X axis from Acceleration
            this._customController.SetAxisValueById(1, Input.acceleration.x);
        }

        if (this._axisButtons != null) {
            foreach(KeyValuePair<int, List<RewiredAxisButton>> axisButton in this._axisButtons) {
                // A Positive button at 0.6 and a Negative one at -0.4 on the same id give 0.2. An
                // empty list gives 0.
                this._customController.SetAxisValueById(axisButton.Key, axisButton.Value.Sum(button => button.Value));
            }
        }

        if (this._buttons != null) {
            foreach(KeyValuePair<int, List<RewiredButton>> button in this._buttons) {
                // The id reads as pressed if any button in the group is pressed. An empty group
                // reports false.
                bool isPressed = false;
                foreach (RewiredButton rewiredButton in button.Value) {
                    if (!rewiredButton.IsPressed)
                        continue;
                    isPressed = true;
                    break;
                }
                this._customController.SetButtonValueById(button.Key, isPressed);
            }
        }
    }

    /// <summary>
    /// Lists are created lazily for each element id, and the same button is never listed twice
    /// under one id.
    /// </summary>
    public void AddAxisButton(RewiredAxisButton button) {
        if (this._axisButtons == null) {
            this._axisButtons = new Dictionary<int, List<RewiredAxisButton>>
            {
                { button.ElementId, new List<RewiredAxisButton> { button } }
            };
            return;
        }

        if (this._axisButtons.ContainsKey(button.ElementId)) {
            if (!this._axisButtons[button.ElementId].Contains(button))
                this._axisButtons[button.ElementId].Add(button);
            return;
        }

        this._axisButtons.Add(button.ElementId, new List<RewiredAxisButton>{button});
    }

    public void RemoveAxisButton(RewiredAxisButton button) {
        if (this._axisButtons == null)
            return;

        if (!this._axisButtons.ContainsKey(button.ElementId))
            return;

        // The key stays with a possibly empty list, so that id keeps receiving 0 or false each
        // update.
        this._axisButtons[button.ElementId].Remove(button);
    }

    public void AddButton(RewiredButton button) {
        if (this._buttons == null) {
            this._buttons = new Dictionary<int, List<RewiredButton>> { { button.ElementId, new List<RewiredButton> { button } } };
            return;
        }

        if (this._buttons.ContainsKey(button.ElementId)) {
            if (!this._buttons[button.ElementId].Contains(button))
                this._buttons[button.ElementId].Add(button);
            return;
        }

        this._buttons.Add(button.ElementId, new List<RewiredButton>{button});
    }

    public void RemoveButton(RewiredButton button) {
        if (this._buttons == null)
            return;

        if (!this._buttons.ContainsKey(button.ElementId))
            return;

        this._buttons[button.ElementId].Remove(button);
    }
}
