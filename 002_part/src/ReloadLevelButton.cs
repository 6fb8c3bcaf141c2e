/*
 * Button that reloads the level through LevelManager; a click before the manager is initialized
 * sets a flag, and the reload runs when OnLevelsInitialized fires. The level-initialized and click
 * listeners are added on enable and removed on disable, keeping one registration each.
 */
using UnityEngine;
using VelraVel.Common.Runtime.Utils;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ReloadLevelButton : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    bool _waitingForLevelManager = false;
    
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
        if(_button == null)
        {
            // RequireComponent guarantees a Button here, so an unassigned field is filled from
            // this GameObject.
            _button = GetComponent<Button>();
        }
    }

    private void OnLevelsInitialized()
    {
        // With no click pending, initialization triggers no reload.
        if(_waitingForLevelManager)
        {
            _levelManager.ReloadLevel();
        }
    }

    private void OnButtonClicked()
    {
        if(!_levelManager.Initialized)
        {
            _waitingForLevelManager = true;
            return;
        }
        _levelManager.ReloadLevel();
    }
}
