/*
 * Shows a level's stored best time as mm:ss.cc, or "N/A" when there is none. When the level has an
 * achievement entry, it also drives an animator with the achievement percentage for that time.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class BestTimeVisuals : LevelInformation
{
	[SerializeField]
	private TextField _textField;

	[SerializeField]
	private Animator _achievementAnimator;
	[SerializeField]
	private string _hiddenStringParam = "hidden";
	[SerializeField]
	private string _achievementPercentageStringParam = "achievement";

	protected override void UpdateLevelId(string levelId)
	{
		_levelId = levelId;

		if (_textField == null)
		{
			return;
		}

		var bestTime = new CheckpointTimes(_levelId).GetBestTimeInSeconds();

		// A negative best time means no record exists.
		if (bestTime < 0)
		{
			_textField.text = "N/A";
			return;
		}

		//convert float seconds to timespan
		var timeSpan = new TimeSpan((long)Math.Round((bestTime * 100), MidpointRounding.AwayFromZero) * 10L * 1000L * 10L);
		// Example: 83.456 s rounds to 8346 hundredths, at 100,000 ticks each, which gives Minutes
		// 1, Seconds 23 and Milliseconds 460, shown as "01:23.46".
		_textField.text = string.Format("{0:00}:{1:00}.{2:00}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds / 10);

		if (_achievementAnimator == null || string.IsNullOrEmpty(_achievementPercentageStringParam))
		{
			return;
		}

		var levelAchievements = LevelRewardsSettings.Instance.LevelAchievements;

		if (!levelAchievements.ContainsKey(_levelId))
		{
			return;
		}

		var reward = levelAchievements[_levelId];
		// The percentage comes from the rounded tick count, so it matches the displayed time
		// rather than the raw float.
		var achievementPercentage = reward.GetAchievementPercentageForTime(timeSpan.Ticks);

		_achievementAnimator.SetBool(_hiddenStringParam, false);
		_achievementAnimator.SetFloat(_achievementPercentageStringParam, achievementPercentage);
	}
}
