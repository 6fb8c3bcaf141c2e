/*
 * Keeps Rewired player 0 for game code and passes on-screen button registrations to the
 * TouchInputController on the same object. RewiredButton and RewiredAxisButton register themselves
 * through this singleton when they are enabled and remove themselves when they are disabled.
 */
using VelraVel.Common.Runtime.Utils;
using Rewired;
using UnityEngine;

[RequireComponent(typeof(TouchInputController))]
public class GameInputManager : SingletonMonoBehaviour<GameInputManager> {
    [SerializeField]
    private TouchInputController _touchInputController;
    private Player _player;

    public Player MainPlayer {
        get { return this._player; }
    }

    /// <summary>
    /// Caches Rewired player 0. TouchInputController takes its touch controller from the same
    /// player.
    /// </summary>
    protected override void Initialise() {
        this._player = ReInput.players.GetPlayer(0);
    }

    private void InitializeSerializedFields() {
        if (this._touchInputController == null)
            this._touchInputController = GetComponent<TouchInputController>();
    }

    /// <summary>
    /// Each Add and Remove call here does nothing while _touchInputController is unset, so a
    /// registration made then is dropped, not queued.
    /// </summary>
    public void AddAxisButton(RewiredAxisButton button) {
        if (this._touchInputController == null)
            return;

        this._touchInputController.AddAxisButton(button);
    }

    public void RemoveAxisButton(RewiredAxisButton button) {
        if (this._touchInputController == null)
            return;

        this._touchInputController.RemoveAxisButton(button);
    }

    public void AddButton(RewiredButton button) {
        if (this._touchInputController == null)
            return;

        this._touchInputController.AddButton(button);
    }

    public void RemoveButton(RewiredButton button) {
        if (this._touchInputController == null)
            return;

        this._touchInputController.RemoveButton(button);
    }
}
