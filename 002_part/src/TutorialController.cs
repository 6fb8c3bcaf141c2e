/*
 * Runs tutorial prompts that freeze gameplay by setting Time.timeScale to 0 until the player gives
 * the requested input on Rewired player 0. Meanwhile it shows lean panels or pulses buttons. Waits
 * run as coroutines, and their conditions use real time, so they keep advancing while frozen.
 * ForceLeanBackInput works differently: it freezes the game whenever the bike is not leaning back
 * and unfreezes it when it is. This goes on until user control ends or RemoveForceLeanBackInput is
 * called.
 */
using System;
using System.Collections;
using Rewired;
using UnityEngine;
using VelraVel.Common.Runtime.Utils;

/// <summary>
/// Controls the tutorial panels at level start.
/// </summary>
public class TutorialController : MonoBehaviour {
    [SerializeField]
    private Pulse _forwardTiltButtonPulse;
    [SerializeField]
    private Pulse _backwardTiltButtonPulse;
    [SerializeField]
    private Pulse _throttleButtonPulse;
    [SerializeField]
    private Pulse _brakeButtonPulse;
    [SerializeField]
    private Animator _leanForwardPanelAnimator;
    [SerializeField]
    private Animator _leanBackwardPanelAnimator;
    [SerializeField]
    private GameObject _leanForwardPanel;
    [SerializeField]
    private GameObject _leanBackwardPanel;
    [SerializeField]
    private BikeController _bikeController;
    /// <summary>
    /// This is set in Start. Wait conditions read it, so a WaitFor issued before Start would read a
    /// null player.
    /// </summary>
    private Player _playerInput;
    private ForceCondition _forceInputCondition;

    private void Start() {
        this._playerInput = SingletonMonoBehaviour<GameInputManager>.Instance.MainPlayer;
    }

    /// <summary>
    /// Parsing ignores case, and failures are logged instead of thrown. Text such as "7" parses to
    /// an undefined value, and the enum overload's throw is caught here too.
    /// </summary>
    public void WaitFor(string waitForInput) {
        if (string.IsNullOrEmpty(waitForInput)) {
            Debug.Log("The string cannot be null or empty");
            return;
        }

        try {
            WaitInput waitInput = (WaitInput)Enum.Parse(typeof(WaitInput), waitForInput, true);
            this.WaitFor(waitInput);
        }
        catch(Exception e) {
            Debug.Log(e.Message);
        }
    }

    public void WaitFor(WaitInput waitForInput) {
        // Real time is used because Time.time stops advancing once timeScale is 0.
        float startTime = Time.realtimeSinceStartup;
        WaitForWithCallback waitFunction;
        switch (waitForInput) {
            case WaitInput.WaitForForwardTilt:
                this.ActivateLeanForward();
                // Waiting continues while the axis has not gone positive or less than 2 real
                // seconds have passed. For example, 0.5 at 1.5 s still waits, and 0.5 at 2.1 s
                // ends the prompt. The backward and brake cases wait for a negative value instead.
                waitFunction = new WaitForWithCallback(
                    () => this._playerInput.GetAxis((int)DefaultActionId.Horizontal) <= 0f || Time.realtimeSinceStartup - startTime < 2f,
                    this.DeactivateLeanForward);
                break;
            case WaitInput.WaitForBackwardTilt:
                this.ActivateLeanBackward();
                waitFunction = new WaitForWithCallback(
                    () => this._playerInput.GetAxis((int)DefaultActionId.Horizontal) >= 0f || Time.realtimeSinceStartup - startTime < 2f,
                    this.DeactivateLeanBackward);
                break;
            case WaitInput.WaitForThrottle:
                this._throttleButtonPulse.DoEffect();
                waitFunction = new WaitForWithCallback(
                    () => this._playerInput.GetAxis((int)DefaultActionId.Vertical) <= 0f || Time.realtimeSinceStartup - startTime < 2f,
                    this._throttleButtonPulse.DoResetToOriginalScale);
                break;
            case WaitInput.WaitForBrake:
                this._brakeButtonPulse.DoEffect();
                waitFunction = new WaitForWithCallback(
                    () => this._playerInput.GetAxis((int)DefaultActionId.Vertical) >= 0f || Time.realtimeSinceStartup - startTime < 2f,
                    this._brakeButtonPulse.DoResetToOriginalScale);
                break;
            default:
                throw new ArgumentOutOfRangeException("waitForInput", waitForInput, null);
        }

        StartCoroutine(this.Wait(waitFunction));
    }

    public void ForceLeanBackInput() {
        // The constructor checks the condition at once. If the bike is not leaning back, the game
        // freezes and the panel shows immediately.
        this._forceInputCondition = new ForceCondition(
            () => this._bikeController.IsLeaningBack,
            this.DeactivateForceLeanBackward,
            this.ActivateForceLeanBackward);

        StartCoroutine(this.ForceInput());
    }

    /// <summary>
    /// The ForceInput loop sees the null on its next frame, exits, unfreezes and hides the panel.
    /// </summary>
    public void RemoveForceLeanBackInput() {
        _forceInputCondition = null;
    }

    private IEnumerator ForceInput() {
        // Yielding null resumes every frame even at timeScale 0, so the check keeps running while
        // frozen.
        while (this._bikeController.IsUserControlled && this._forceInputCondition != null) {
            this._forceInputCondition.CheckCondition();
            yield return null;
        }

        // Hides the panel on exit and restores timeScale, which the force held at 0 while the bike
        // was not leaning back.
        this.DeactivateForceLeanBackward();
        this._forceInputCondition = null;
    }

    /// <summary>
    /// Activates lean forward panel.
    /// </summary>
    private void ActivateLeanForward() {
        // The animator is preferred, and the panel object is activated only when there is no
        // animator. The deactivate methods run both hide steps.
        if (this._leanForwardPanelAnimator != null)
            this._leanForwardPanelAnimator.Play("Show");
        else if (this._leanForwardPanel != null)
            this._leanForwardPanel.SetActive(true);

        if (this._forwardTiltButtonPulse != null)
            this._forwardTiltButtonPulse.DoEffect();
    }

    /// <summary>
    /// Deactivates lean forward panel.
    /// </summary>
    private void DeactivateLeanForward() {
        if (this._leanForwardPanelAnimator != null)
            this._leanForwardPanelAnimator.Play("Hide");
        if (this._leanForwardPanel != null)
            this._leanForwardPanel.SetActive(false);
        if (this._forwardTiltButtonPulse != null)
            this._forwardTiltButtonPulse.DoResetToOriginalScale();
    }

    /// <summary>
    /// Activates lean backward panel.
    /// </summary>
    private void ActivateLeanBackward() {
        if (this._leanBackwardPanelAnimator != null)
            this._leanBackwardPanelAnimator.Play("Show");
        else if (this._leanBackwardPanel != null)
            this._leanBackwardPanel.SetActive(true);

        if (this._backwardTiltButtonPulse != null)
            this._backwardTiltButtonPulse.DoEffect();
    }

    /// <summary>
    /// Deactivates lean backward panel.
    /// </summary>
    private void DeactivateLeanBackward() {
        if (this._leanBackwardPanelAnimator != null)
            this._leanBackwardPanelAnimator.Play("Hide");
        if (this._leanBackwardPanel != null)
            this._leanBackwardPanel.SetActive(false);
        if (this._backwardTiltButtonPulse != null)
            this._backwardTiltButtonPulse.DoResetToOriginalScale();
    }

    private void ActivateForceLeanBackward() {
        Time.timeScale = 0f;
        this.ActivateLeanBackward();
    }

    /// <summary>
    /// This sets timeScale to 1 instead of restoring an earlier value, unlike Wait.
    /// </summary>
    private void DeactivateForceLeanBackward() {
        this.DeactivateLeanBackward();
        Time.timeScale = 1f;
    }

    private IEnumerator Wait(Func<bool> waitFunction) {
        float previousTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        yield return new WaitWhile(waitFunction);
        Time.timeScale = previousTimeScale;
    }

    /// <summary>
    /// The previous timeScale is saved and restored only after the callback has hidden the prompt.
    /// WaitWhile polls each frame regardless of timeScale.
    /// </summary>
    private IEnumerator Wait(WaitForWithCallback waitFunction) {
        float previousTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        yield return new WaitWhile(waitFunction.WaitFunc);

        if (waitFunction.Callback != null)
            waitFunction.Callback();

        Time.timeScale = previousTimeScale;
    }

    public enum WaitInput {
        WaitForForwardTilt,
        WaitForBackwardTilt,
        WaitForThrottle,
        WaitForBrake,
    }

    public class WaitForWithCallback {
        public Func<bool> WaitFunc;
        public Action Callback;

        public WaitForWithCallback(Func<bool> waitFunc, Action callback) {
            this.WaitFunc = waitFunc;
            this.Callback = callback;
        }
    }

    /// <summary>
    /// An edge-triggered watcher: callbacks fire only when the condition's value changes between
    /// checks.
    /// </summary>
    public class ForceCondition {
        public Func<bool> Condition;
        public Action ConditionMet;
        public Action ConditionFailed;
        private bool lastConditionValue;

        public ForceCondition(Func<bool> condition, Action conditionMet, Action conditionFailed) {
            this.Condition = condition;
            this.ConditionMet = conditionMet;
            this.ConditionFailed = conditionFailed;
            // The initial value fires its matching callback, so the starting state is applied
            // before the first CheckCondition.
            this.lastConditionValue = this.Condition();
            if (this.lastConditionValue)
                this.ConditionMet();
            else
                this.ConditionFailed();
        }

        /// <summary>
        /// The sequence false, false, true gives one ConditionMet, on the third check.
        /// </summary>
        public void CheckCondition() {
            bool conditionValue = this.Condition();
            if (this.lastConditionValue == conditionValue)
                return;

            this.lastConditionValue = conditionValue;
            if (this.lastConditionValue)
                this.ConditionMet();
            else
                this.ConditionFailed();
        }
    }
}
