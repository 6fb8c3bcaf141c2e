using Xunit;

public class RewardTests
{
    [Fact]
    public void AchievementTiersPickTheLastTierMetAndPayItsReward()
    {
        var reward = new LevelReward("desert-1", 2);
        var field = typeof(LevelReward).GetField("_achievements", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var tiers = (System.Collections.Generic.List<LevelReward.Achievement>)field.GetValue(reward);
        tiers[0].TimeInTicks = 300000000L;
        tiers[0].CurrencyEarned = 30;
        tiers[1].TimeInTicks = 600000000L;
        tiers[1].CurrencyEarned = 50;

        Assert.Equal(1f, reward.GetAchievementPercentageForTime(450000000L));
        Assert.Equal(50, reward.GetRewardForAchievement(1f));
        Assert.Equal(0f, reward.GetAchievementPercentageForTime(700000000L));
        Assert.Equal(reward.DefaultCurrencyEarned, reward.GetRewardForAchievement(0f));
        Assert.Equal(30, reward.GetRewardForAchievement(0.5f));
    }
}
