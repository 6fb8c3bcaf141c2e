using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using VelraVel.Common.Runtime.Utils;

/// <summary>
/// Counts flips from the bike body's z rotation, records them in a LevelStuntCount and saves them
/// when the active scene changes.
/// </summary>
public class StuntCounter : MonoBehaviour {
    [SerializeField]
    private BikeController _bikeController;
    [SerializeField]
    private UnityEvent _onFrontFlipEvent;
    [SerializeField]
    private UnityEvent _onBackFlipEvent;
    private bool _possibleFlip;
    private LevelStuntCount _stuntCount;

    private void Start() {
        this.InitializeSerializedFields();
        LevelManager levelManager = SingletonMonoBehaviour<LevelManager>.Instance;
        // With no initialized level, _stuntCount stays null and the scene-change save is never
        // hooked up, but Update still runs and raises the flip events.
        if (!levelManager.Initialized)
            return;
        this._stuntCount = new LevelStuntCount(levelManager.CurrentLevelData.UniqueId);
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void Update() {
        if (this._bikeController.Body == null)
            return;
        // Passing 210 to 220 degrees marks the bike as upside down, which arms the flip detector.
        if (_bikeController.Body.rotation.eulerAngles.z > 210) {
            if (_bikeController.Body.rotation.eulerAngles.z < 220) {
                this._possibleFlip = true;
            }
        }

        // Once armed, the first frame past 320 counts a back flip and disarms, so one rotation
        // counts once.
        if (_bikeController.Body.rotation.eulerAngles.z > 320 && this._possibleFlip) {
            this._possibleFlip = false;
            this._stuntCount?.IncrementBackflip();
            this._onBackFlipEvent.Invoke();
        }

        // Under 30 degrees counts a front flip. Which check fires depends on which way the angle
        // wrapped after the arming band.
        if (_bikeController.Body.rotation.eulerAngles.z < 30 && this._possibleFlip) {
            this._possibleFlip = false;
            this._stuntCount?.IncrementFrontflip();
            this._onFrontFlipEvent.Invoke();
        }
    }

    private void InitializeSerializedFields() {
        if (this._bikeController == null)
            this._bikeController = FindObjectOfType<BikeController>();
    }

    /// <summary>
    /// Saves on the first active scene change, the level being left, so counts persist, then lets
    /// the counter go.
    /// </summary>
    private void OnActiveSceneChanged(Scene firstScene, Scene scene) {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
        if (_stuntCount == null)
            return;
        this._stuntCount.Save();
    }
}
