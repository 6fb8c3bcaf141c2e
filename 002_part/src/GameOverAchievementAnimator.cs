/*
 * Turns a finish time into an achievement percentage and feeds it to an animator float. The value
 * is stored, so if the animator is inactive when stats arrive, OnEnable applies it later, as long
 * as it is above zero.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class GameOverAchievementAnimator : GameOverComponent
{
    private enum Time
    {
        CurrentTime,
        BestTime
    }

    [SerializeField]
    string _achievementPercentageStringParam = "achievement";

    [SerializeField]
    Time _time;

    [SerializeField]
    Animator _animator;

    private float _timeAchievement = 0;

    private void OnEnable()
    {
        if (_animator != null && _timeAchievement > 0)
        {
            _animator.SetFloat(_achievementPercentageStringParam, _timeAchievement);
        }
    }

    public override void ShowGameOverStat(LevelController levelController)
    {
        if (_animator == null || string.IsNullOrEmpty(_achievementPercentageStringParam))
            return;
        
        float t = levelController.CurrentTime;

        if (this._time == Time.BestTime)
            t = levelController.FirstPlay ? t : levelController.BestTime;

        if (levelController.LevelReward == null)
            return;
        
        // Seconds become ticks, e.g. 12.5 s is 125,000,000 ticks.
        _timeAchievement = levelController.LevelReward.GetAchievementPercentageForTime((long)(t * TimeSpan.TicksPerSecond));

        if (_animator.gameObject.activeInHierarchy)
        {
            _animator.SetFloat(_achievementPercentageStringParam, _timeAchievement);
        }
    }
}
