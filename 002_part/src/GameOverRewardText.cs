/*
 * Shows the currency earned for the current time and keeps that amount until CollectReward adds it
 * to the player's balance. CollectReward then zeroes the amount, so a second collect adds nothing.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class GameOverRewardText : GameOverComponent
{
    [SerializeField]
    private TextField _rewardsEarnedTextfield;

    [SerializeField]
    private string _rewardsEarnedString;

    [SerializeField]
    private string _firstPlayBonusString;

    int _totalRewardEarned;

    public override void ShowGameOverStat(LevelController levelController)
    {
        if (_rewardsEarnedTextfield == null)
            return;

        string currencySymbol = ResourceSingleton<CurrencySettings>.Instance.Symbol;

        if (levelController.LevelReward == null)
        {
            // Without a reward table the text is cleared and the stored amount is left as it was.
            _rewardsEarnedTextfield.text = string.Empty;
            return;
        }

        float achievementPercentage = levelController.LevelReward.GetAchievementPercentageForTime((long)(levelController.CurrentTime * TimeSpan.TicksPerSecond));
        _totalRewardEarned = levelController.LevelReward.GetRewardForAchievement(achievementPercentage);

        if (_rewardsEarnedTextfield != null)
        {
            _rewardsEarnedTextfield.text = _rewardsEarnedString + " " + _totalRewardEarned + currencySymbol;
        }

        if (levelController.FirstPlay)
        {
            // Both the shown bonus and the new total truncate, e.g. 57 earned shows a bonus of 11
            // and stores 68 (from 68.4).
            int bonus = (int)(_totalRewardEarned * 0.2);
            _rewardsEarnedTextfield.text += "\n" + _firstPlayBonusString + " " + bonus + currencySymbol;

            _totalRewardEarned = (int)(_totalRewardEarned * 1.2f); //apply bonus, see above
        }
    }

    public void CollectReward()
    {
        VelraVel.Common.Runtime.Utils.SingletonMonoBehaviour<CurrencyManager>.Instance.AddCurrency(_totalRewardEarned, false);
        _totalRewardEarned = 0;
    }
}
