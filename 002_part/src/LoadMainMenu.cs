/*
 * Button component that calls LevelManager.LoadMainMenu on click, finding its Button on the same
 * GameObject if none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using VelraVel.Common.Runtime.Utils;

/// <summary>
/// Button that returns to the main menu; each enable adds the click listener once.
/// </summary>
[RequireComponent(typeof(Button))]
public class LoadMainMenu : MonoBehaviour
{
    [SerializeField]
    private Button _button;

    private LevelManager _levelManager = null;

    private void OnEnable()
    {
        InitializeSerializedFields();

        _levelManager = SingletonMonoBehaviour<LevelManager>.Instance;

        if(_button != null)
        {
            // There is no OnDisable to remove the listener, so removing first stops re-enables
            // from stacking extra listeners that would each call LoadMainMenu.
            _button.onClick.RemoveListener(OnButtonClicked);
            _button.onClick.AddListener(OnButtonClicked);
        }
    }
    private void InitializeSerializedFields()
    {
        if(_button == null)
        {
            _button = GetComponent<Button>();
        }
    }

    private void OnButtonClicked()
    {
        _levelManager.LoadMainMenu();
    }
}
