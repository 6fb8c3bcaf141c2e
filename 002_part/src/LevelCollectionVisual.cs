#define UNLOCK

using UnityEngine;
using UnityEngine.UI;

using VelraVel.Common.Runtime.Gui;
using VelraVel.Common.Runtime.Gui.Layouts;
using VelraVel.Common.Runtime.Utils;

[RequireComponent(typeof(Button))]
public class LevelCollectionVisual : MonoBehaviour
{
    //Animator Parameters
    [SerializeField]
    string _lockedAnimatorParam = "Locked";

    [SerializeField]
    string _unlockableAnimatorParam = "Unlockable";

    [SerializeField]
    int _levelCollectionIndex;

    [SerializeField]
    Animator _animator;

    [SerializeField]
    ScrollingMenuLayout _levelMenu;

    [SerializeField]
    UnlockLevelCollectionProductData _product;

    [HideInInspector]
    [SerializeField]
    Button _button;

    LevelCollection _levelCollection;

    LevelManager _levelManager;

    [SerializeField]
    string _unlockPopupPath = "Default Popup";

    bool _unlockable = true;

    private void OnEnable()
    {
        _levelManager = SingletonMonoBehaviour<LevelManager>.Instance;
        if (_levelManager.Initialized)
        {
            OnLevelsInitialized();
        }

        _levelManager.OnLevelsInitialized += OnLevelsInitialized;
        _levelManager.OnLevelCollectionUnlocked += OnCollectionUpdated;
    }

    private void OnDisable()
    {
        if (_levelManager == null)
            return;

        _levelManager.OnLevelsInitialized -= OnLevelsInitialized;
        _levelManager.OnLevelCollectionUnlocked -= OnCollectionUpdated;
    }

    public void GoToLevelCollection()
    {
        if (_levelCollection == null || _levelCollection.Levels.Count == 0)
            return;

        if (_levelCollection.Locked)
        {
            #if UNLOCK
            if (_unlockable && _product != null)
            {
                _product.OnProductConsumed += OnCollectionUnlocked;

                //unlock
                PopupManager.GetPopupInstance(this, _unlockPopupPath, null, null, null, null)
                    .SetTitle(_product.Name)
                    .SetMessage(_product.Description)
                    .SetAcceptButtonCallback(UnlockCollection)
                    .Show();
            }
            #endif

            return;
        }
        
        LevelData levelToSelect = _levelCollection.LastUnlockedLevel;
        if (levelToSelect == null || levelToSelect.Completed == true)
        {
            levelToSelect = _levelCollection.Levels[0];
        }

        //find the correct button, it needs to be added in the level menu
        foreach (ScrollingMenuItem item in _levelMenu.Items)
        {
            if (!item.IsSelectable)
                continue;

            LevelInformationProvider provider = item.GetComponent<LevelInformationProvider>();
            if (provider == null)
                continue;

            if (provider.LevelId != levelToSelect.UniqueId)
                continue;

            _levelMenu.SelectItem(item);
            break;
        }
    }

    void InitialiseSerializedFields()
    {
        if (_button == null)
            _button = GetComponent<Button>();

        if (_animator == null)
            _animator = GetComponent<Animator>();

        if (_levelMenu == null)
            _levelMenu = FindObjectOfType<ScrollingMenuLayout>();
    }

    void OnLevelsInitialized()
    {
        if (_levelManager.LevelCollections.Count <= _levelCollectionIndex)
            return;

        _levelCollection = _levelManager.LevelCollections[_levelCollectionIndex];

        if (_animator == null || string.IsNullOrEmpty(_lockedAnimatorParam))
            return;

        _animator.SetBool(_lockedAnimatorParam, _levelCollection.Locked);
        
        if (_levelCollectionIndex <= 0)
            return;

        LevelCollection previousLevelCollection = _levelManager.LevelCollections[_levelCollectionIndex - 1];
        _unlockable = !previousLevelCollection.Locked;

        _animator.SetBool(_unlockableAnimatorParam, _unlockable);
    }

    void OnCollectionUpdated(LevelCollection updatedLevelCollection)
    {
        if (updatedLevelCollection == _levelCollection || _levelCollectionIndex <= 0)
            return;

        if (_animator == null || string.IsNullOrEmpty(_lockedAnimatorParam))
            return;

        LevelCollection previousLevelCollection = _levelManager.LevelCollections[_levelCollectionIndex - 1];
        _unlockable = !previousLevelCollection.Locked;

        _animator.SetBool(_unlockableAnimatorParam, _unlockable);
    }

    void UnlockCollection()
    {
        if (_levelCollection == null)
            return;

        _product.Purchase();
    }

    void OnCollectionUnlocked(BaseProductData product)
    {
        product.OnProductConsumed -= OnCollectionUnlocked;

        if (_animator != null && !string.IsNullOrEmpty(_lockedAnimatorParam))
            _animator.SetBool(_lockedAnimatorParam, false);

        _levelManager.UnlockLevelCollection(_levelCollection);
        GoToLevelCollection();
    }
}
