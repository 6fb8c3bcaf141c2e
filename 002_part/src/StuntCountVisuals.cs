using UnityEngine;

/// <summary>
/// Fills a text field with the stunt count for a given level.
/// </summary>
public class StuntCountVisuals : LevelInformation
{
    private enum StuntType
    {
        Frontflip,
        Backflip,
        All
    }

    [SerializeField]
    private StuntType _stuntType;
    [SerializeField]
    private TextField _textField;

    /// <summary>
    /// With no text field assigned, the method returns before storing the level id.
    /// </summary>
    protected override void UpdateLevelId(string levelId)
    {
        if (_textField == null)
        {
            return;
        }

        _levelId = levelId;

        LevelStuntCount levelStuntCount = new LevelStuntCount(_levelId);
        // Both All and any value not listed fall through to the total count.
        switch (_stuntType)
        {
            case StuntType.Frontflip:
                _textField.text = levelStuntCount.Frontflips.ToString();
                break;
            case StuntType.Backflip:
                _textField.text = levelStuntCount.Backflips.ToString();
                break;
            default:
                _textField.text = levelStuntCount.TotalStunts.ToString();
                break;
        }
    }
}
