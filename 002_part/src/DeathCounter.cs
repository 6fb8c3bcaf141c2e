/*
 * Counts bike crashes for the current level, shows the running total in a text field and saves it
 * when the active scene changes. Start builds the counter from the level's unique id, then
 * subscribes to the crash event and to the scene change. Nothing happens if the level manager is
 * not yet initialized.
 */
using UnityEngine;

public class DeathCounter : MonoBehaviour
{
    [SerializeField]
    private TextField _textField;

    [SerializeField]
    private BikeController _bikeController;

    LevelDeathCount _deathCount;

    private void Start()
    {
        LevelManager levelManager = VelraVel.Common.Runtime.Utils.SingletonMonoBehaviour<LevelManager>.Instance;
        // Returning here leaves the counter null with no listeners attached, so crashes in this
        // scene are not counted.
        if (!levelManager.Initialized)
            return;

        LevelData currentLevel = levelManager.CurrentLevelData;
        _deathCount = new LevelDeathCount(currentLevel.UniqueId);


        if(_bikeController != null)
            _bikeController.OnBikeCrashed.AddListener(OnBikeCrashed);

        if (_textField != null)
            _textField.text = _deathCount.Data.ToString();

        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    private void InitializeSerializedFields()
    {
        if (_textField == null)
            _textField = TextField.GetTextFieldComponent(gameObject);

        if(_bikeController == null)
            _bikeController = FindObjectOfType<BikeController>();
    }

    #region Event Callbacks
    private void OnBikeCrashed()
    {
        // Save is called only on the scene change, not on each crash.
        _deathCount.Increment();
        if (_textField != null)
            _textField.text = _deathCount.Data.ToString();
    }

    void OnActiveSceneChanged(UnityEngine.SceneManagement.Scene firstScene, UnityEngine.SceneManagement.Scene scene)
    {
        // The level is left: saved once, then the counter is let go.
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= OnActiveSceneChanged;

        if (_deathCount == null)
            return;

        _deathCount.Save();
    }

    #endregion
}
