/*
 * Level-select entry that, on Start, shows its index within the category and hands its level id to
 * every LevelInformation child. When LoadLevel is called, it loads that level through
 * LevelManager.
 */
using UnityEngine;
using VelraVel.Common.Runtime.Utils;
using VelraVel.Common.Runtime.Attributes;

public class LevelInformationProvider : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    private int _categoryIndex;
    [HideInInspector]
    [SerializeField]
    private int _levelIndexInCategory;
    [SerializeField]
    private string _levelId;
    [SerializeField]
    private TextField _levelNumberText;
    [SerializeField]
    private LevelInformation[] _levelInformations;

    public int CategoryIndex { get{return _categoryIndex;} set{_categoryIndex = value;}}
    public int LevelIndexInCategory{get{return _levelIndexInCategory;}set{_levelIndexInCategory = value;}}
    public string LevelId{get{return _levelId;}set{_levelId = value;}}

    /// <summary>
    /// The child components are found only once; an assigned array that holds any is kept.
    /// </summary>
    private void OnValidate()
    {
        if(_levelInformations != null && _levelInformations.Length > 0)
        {
            return;
        }

        _levelInformations = GetComponentsInChildren<LevelInformation>();
    }

    void Start()
    {
        // OnValidate runs only in the editor, so calling it here fills the array in builds as
        // well.
        OnValidate();

        if(_levelNumberText != null)
        {
            // Shows the stored index unchanged, with no offset added.
            _levelNumberText.text = _levelIndexInCategory.ToString();
        }
        
        foreach(var component in _levelInformations)
        {
            component.LevelId = _levelId;
        }
    }

    public void LoadLevel()
    {
        if(string.IsNullOrEmpty(_levelId))
        {
            return;
        }

        var levelManager = SingletonMonoBehaviour<LevelManager>.Instance;
        levelManager.LoadLevel(_levelId, false);
    }
}
