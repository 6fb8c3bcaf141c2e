using System;
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using UnityEngine;

/// <summary>
/// Currency for one level, scaled by how fast the level was finished.
/// </summary>
[Serializable]
public class LevelReward
{
    [Serializable]
    public class Achievement : SerializableCustomData
    {
        [TimeSpan]
        [SerializeField]
        public long TimeInTicks = 0L;
        [SerializeField]
        public int CurrencyEarned = 0;
    }

    [SerializeField]
    private string _levelId;
    [SerializeField]
    private int _defaultCurrencyEarned = 0;
    [SerializeField]
    private List<Achievement> _achievements = null;

    public string LevelId{get{return _levelId;}}
    public int DefaultCurrencyEarned{get{return _defaultCurrencyEarned;}}

    /// <summary>
    /// Creates achievementCount empty tiers; zero or less leaves the list null, and the percentage
    /// methods would then fail.
    /// </summary>
    public LevelReward(string levelId, int achievementCount = 2)
    {
        _levelId  =levelId;

        if(achievementCount > 0)
        {
            _achievements = new List<Achievement>(achievementCount);   
            for(int i = 0 ; i < achievementCount;i++)
            {
                _achievements.Add(new Achievement());
            }
        }  
    }

    /// <summary>
    /// The result comes from the last tier, in list order, whose time limit the time fits within.
    /// With 2 tiers, meeting the second tier's limit gives 2/2 = 1.0. Tiers are expected slowest
    /// first, so a faster run reaches a later tier; the result is 0 when no limit is met.
    /// </summary>
    public float GetAchievementPercentageForTime(long timeInTicks)
    {
        float percentage = 0f;

        for(int i = 0; i < _achievements.Count; i++)
        {
            var achievement = _achievements[i];
            if(timeInTicks <= achievement.TimeInTicks)
            {
                percentage =  (float)(i+1) / _achievements.Count;
                Debug.Log("Percentage =  " + percentage+ "( "+(i+1)+" / achievemnt count: " + _achievements.Count + ") for time smaller than " + achievement.TimeInTicks);
            }
        }
        Debug.Log("Time Achievemnt "  + percentage + " for time "+ timeInTicks);
        return percentage;
    }

    /// <summary>
    /// The percentage maps back to a tier index, e.g. 2 tiers at 0.5 gives index 0 and at 1.0 gives
    /// index 1. Zero or less pays the default reward.
    /// </summary>
    public int GetRewardForAchievement(float achievementPercentage)
    {
        if(achievementPercentage <= 0f)
        {
            return _defaultCurrencyEarned;
        }
        var rewardIndex = (int) (_achievements.Count * achievementPercentage) - 1;
        if(rewardIndex >= _achievements.Count)
        {
            return _defaultCurrencyEarned;
        }
        return _achievements[rewardIndex].CurrencyEarned;
    }
}
