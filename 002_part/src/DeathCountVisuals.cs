/// <summary>
/// Shows the stored death count for the level in the text field when the level id is set.
/// </summary>
public class DeathCountVisuals : LevelInformation
{
	[UnityEngine.SerializeField]
	private TextField _textField;

	protected override void UpdateLevelId(string levelId)
	{
		_levelId = levelId;

		var deathCount = new LevelDeathCount(_levelId);

		if (_textField != null)
		{
			_textField.text = deathCount.Data.ToString();
		}
	}
}
