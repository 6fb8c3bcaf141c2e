/*
 * Button that loads LevelManager's current level on click. If the manager is not initialized yet,
 * the click is remembered and the load happens when OnLevelsInitialized fires. Subscriptions are
 * added on enable and removed on disable.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LoadCurrentLevel : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    private bool _waitingForLevelManager = false;
    private LevelManager _levelManager = null;

    private void OnEnable()
    {
        InitializeSerializedFields();

        _levelManager = SingletonMonoBehaviour<LevelManager>.Instance;
        _levelManager.OnLevelsInitialized += OnLevelsInitialized;
        if(_button != null)
        {
            _button.onClick.AddListener(OnButtonClicked);
        }
    }

    private void OnDisable()
    {
        if(_levelManager == null)
        {
            return;
        }

        _levelManager.OnLevelsInitialized -= OnLevelsInitialized;

        if(_button != null)
        {
            _button.onClick.RemoveListener(OnButtonClicked);
        }
    }

    private void InitializeSerializedFields()
    {
        // RequireComponent guarantees a Button on this GameObject, so this lookup fills an
        // unassigned field.
        if(_button == null)
        {
            _button = GetComponent<Button>();
        }
    }

    private void OnLevelsInitialized()
    {
        // With no click pending, initialization alone loads nothing.
        if(_waitingForLevelManager)
        {
            _levelManager.LoadCurrentLevel();
        }
    }

    private void OnButtonClicked()
    {
        if(!_levelManager.Initialized)
        {
            _waitingForLevelManager = true;
            return;
        }

        _levelManager.LoadCurrentLevel();
    }
}
