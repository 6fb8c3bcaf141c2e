/*
 * Settings asset listing level rewards. They are exposed as a dictionary keyed by level id, built
 * on first read and cached.
 */
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingletonAttribute("Assets/Resources/Settings", false)]
public class LevelRewardsSettings : ResourceSingleton<LevelRewardsSettings>
{
	[SerializeField] private List<LevelReward> _levelRewards;
	private Dictionary<string, LevelReward> _levelAchievementsDictionary;

	public Dictionary<string, LevelReward> LevelAchievements
	{
		get
		{
			if (_levelAchievementsDictionary != null)
				return _levelAchievementsDictionary;
			
			// A null list yields a new empty dictionary on each read, and nothing is cached.
			if (_levelRewards == null)
				return new Dictionary<string, LevelReward>();

			// Built once, so later changes to _levelRewards are not seen. When a level id repeats,
			// the first reward is kept.
			_levelAchievementsDictionary = new Dictionary<string, LevelReward>(_levelRewards.Count);

			foreach (var reward in _levelRewards)
			{
				if(!_levelAchievementsDictionary.ContainsKey(reward.LevelId))
					_levelAchievementsDictionary.Add(reward.LevelId, reward);
			}

			return _levelAchievementsDictionary;
		}
	}
}
