// Rule tests on the classes in this process: level locks, level loading, lives, achievement tiers.
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using A = LevelCollectionAccessibility;

public class RuleTests
{
    private const long Delay = 6000000000L, Slack = 50000000L; // ticks per life (10 min); 5 s

    /// <summary>
    /// Turns alternating key/value arguments into a dictionary: P("a", 1, "b", 2) gives {a: 1, b:
    /// 2}. Each key must be a string for the cast, and the integer division drops an odd trailing
    /// argument.
    /// </summary>
    private static Dictionary<string, object> P(params object[] p) =>
        Enumerable.Range(0, p.Length / 2).ToDictionary(i => (string)p[2 * i], i => p[2 * i + 1]);

    /// <summary>
    /// Sets private fields by name through Harness.Set, taking name/value pairs, and returns the
    /// same instance so a build can be written as one expression.
    /// </summary>
    private static T With<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            Harness.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    /// <summary>
    /// The cost defaults to 1; the lives tests pass 6 so that it exceeds the 5 lives held.
    /// </summary>
    private static LevelData Level(string id, int cost = 1) => With(new LevelData(), "_uniqueId", id, "_costToPlay", cost);

    /// <summary>
    /// Initialize runs only after every field is set, since the lock states the tests read come out
    /// of it.
    /// </summary>
    private static LevelCollection Collection(string id, A rule, bool open, int count)
    {
        // Level ids are the collection id plus a 1-based index ("s-1", "s-2", ...), which are the
        // keys the saved prefs in the tests use.
        var c = With(new LevelCollection(), "_uniqueId", id, "_levelAccessibility", rule, "_startUnlocked", open,
            "_levels", Enumerable.Range(1, count).Select(i => Level(id + "-" + i)).ToList());
        c.Initialize();
        return c;
    }

    /// <summary>
    /// Writes one letter per level, checking Completed before Locked: "COL" means the first level
    /// is completed, the second open and the third locked.
    /// </summary>
    private static string Locks(LevelCollection c) => string.Concat(c.Levels.Select(l => l.Completed ? "C" : l.Locked ? "L" : "O"));

    [Fact]
    public void CollectionRulesSetLevelLocksAndUnlockOpensWhatTheRuleAllows()
    {
        // Saved values are JSON-quoted strings, keyed by collection id for a collection's state
        // and by level id for a level's state.
        Harness.Boot(P("l", "\"Open\"", "s-1", "\"Completed\"", "s-3", "\"Completed\""));

        Assert.Equal("OO", Locks(Collection("a", A.AllLevelsOpen, true, 2)));
        var allLocked = Collection("l", A.AllLevelsLocked, false, 2); // saved Open beats the default
        // The saved "Open" unlocks the collection itself, but under AllLevelsLocked its levels
        // stay locked.
        Assert.Equal((false, "LL"), (allLocked.Locked, Locks(allLocked)));
        var sequential = Collection("s", A.LevelUnlockedOnPreviousLevelCompletion, true, 3);
        Assert.Equal("COC", Locks(sequential)); // s-2 follows a completed s-1; saved s-3 beats its default

        // Not unlocked at start and with nothing saved, the collection is locked, and so is its
        // first level.
        var locked = Collection("k", A.LevelUnlockedOnPreviousLevelCompletion, false, 2);
        Assert.Equal("LL", Locks(locked));
        // Unlock opens only the first level under the sequential rule, and it saves the
        // collection's state under its id.
        locked.Unlock();
        Assert.Equal((false, "OL"), (locked.Locked, Locks(locked)));
        Assert.Equal("\"Open\"", PlayerPrefs.GetString("k"));
    }

    [Fact]
    public void CompletingUnlocksTheNextOnlyInSequenceAndNextLevelWraps()
    {
        // Nothing is saved, so every level starts from its defaults.
        Harness.Boot();
        var sequential = Collection("s", A.LevelUnlockedOnPreviousLevelCompletion, true, 3);
        var allLocked = Collection("l", A.AllLevelsLocked, true, 2);
        LevelData first = sequential.Levels[0], last = sequential.Levels[2];

        // The first completion returns true and, under the sequential rule, opens the next level,
        // which then counts as LastUnlockedLevel.
        Assert.True(sequential.CompleteLevel(first));
        Assert.Equal("COL", Locks(sequential));
        Assert.Same(sequential.Levels[1], sequential.LastUnlockedLevel);
        // False for a level that is already completed, and for a level of another collection.
        Assert.False(sequential.CompleteLevel(first));
        Assert.False(sequential.CompleteLevel(allLocked.Levels[0]));
        Assert.True(sequential.CompleteLevel(last));
        Assert.Equal("COC", Locks(sequential));
        // Under AllLevelsLocked, completing a level opens nothing after it, giving "CL".
        Assert.True(allLocked.CompleteLevel(allLocked.Levels[0]));
        Assert.Equal("CL", Locks(allLocked));

        // GetNextLevel wraps from the last level to the first, gives the first for a level outside
        // the collection, and gives null for null.
        Assert.Same(last, sequential.GetNextLevel(sequential.Levels[1]));
        Assert.Same(first, sequential.GetNextLevel(last));
        Assert.Same(first, sequential.GetNextLevel(allLocked.Levels[0]));
        Assert.Null(sequential.GetNextLevel(null));
    }

    [Fact]
    public void LevelManagerRefusesLockedLevelsLockedCollectionsAndUnknownIdsWithoutCharging()
    {
        // Only forest-1 is saved as open, so desert-2 and the forest collection keep their locked
        // defaults.
        Harness.Boot(P("forest-1", "\"Open\""));
        var manager = LevelManager.Instance;
        var seen = new List<string>();
        manager.AttemptingToPlayLockedLevelEvent.AddListener(l => seen.Add(l.UniqueId));
        manager.AttemptingToPlayLockedCollectionEvent.AddListener(c => seen.Add(c.UniqueId));
        manager.OnLevelWillLoad += l => seen.Add("load " + l.UniqueId);

        // desert-2 raises the locked-level event with its id, and forest-1 raises the
        // locked-collection event with "forest". The unknown id raises nothing, and
        // OnLevelWillLoad never fires, so no "load" entry appears.
        manager.LoadLevel("desert-2");
        manager.LoadLevel("forest-1");
        manager.LoadLevel("nowhere-1");

        Assert.Equal(new[] { "desert-2", "forest" }, seen);
        // No life is charged for any refusal: the count stays at 5.
        Assert.Equal(5, LivesManager.Instance.Lives);
    }

    [Fact]
    public void CompleteLevelMovesToTheNextLevelThenToTheNextCollectionAfterTheLast()
    {
        // desert-2 is open and saved as the last played level, so it is the level CompleteLevel
        // works on.
        Harness.Boot(P("desert-1", "\"Completed\"", "desert-2", "\"Open\"", "lastPlayedLevelId", "desert-2"));
        var manager = LevelManager.Instance;
        var completed = new List<string>();
        manager.OnLevelCollectionCompleted += c => completed.Add(c.UniqueId);

        // Completes desert-2, makes desert-3 current and unlocked, and saves it as the last played
        // level.
        manager.CompleteLevel();
        Assert.Equal(("desert-3", false), (manager.CurrentLevelData.UniqueId, manager.CurrentLevelData.Locked));
        Assert.Equal("desert-3", PlayerPrefs.GetString("lastPlayedLevelId"));
        Assert.Empty(completed);

        // Completing desert-3 ends the desert collection: the completed event fires once and play
        // moves on to forest-1.
        manager.CompleteLevel();
        Assert.Equal(new[] { "desert" }, completed);
        Assert.Equal(("forest", "forest-1"), (manager.CurrentLevelCollection.UniqueId, manager.CurrentLevelData.UniqueId));
    }

    [Fact]
    public void ReloadLevelReplaysTheLastLevelWithoutChargingALife()
    {
        Harness.Boot();
        // Registers scenes 0 to 6 under the names "Scene 0" to "Scene 6", so that the loads below
        // find a scene.
        for (int i = 0; i < 7; i++)
            Engine.RegisterScene(i, "Scene " + i, () => { });
        var manager = LevelManager.Instance;
        var loaded = new List<string>();
        manager.OnLevelWillLoad += l => loaded.Add(l.UniqueId);

        manager.LoadLevel("desert-1", true);
        Harness.Wait(1.5f);
        manager.HideNextLevelAd = true;
        manager.ReloadLevel();

        Assert.Equal(new[] { "desert-1", "desert-1" }, loaded);
        // Only the first load charges a life (5 to 4); the reload charges none.
        Assert.Equal(4, LivesManager.Instance.Lives);
    }

    [Fact]
    public void LivesAddOneEventPerLifeAndARefusedCostChargesNothing()
    {
        Harness.Boot(P("lives-total", 2));
        var lives = LivesManager.Instance;
        var changes = new List<string>();
        int noLives = 0;
        lives.OnLivesValueChanged += (from, to) => changes.Add(from + ">" + to);
        lives.NoMoreLivesEvent.AddListener(() => noLives++);

        // Adding 3 lives to 2 raises three single steps rather than one 2>5 change, and the new
        // total of 5 is saved.
        lives.AddLives(3);
        Assert.Equal(new[] { "2>3", "3>4", "4>5" }, changes);
        Assert.Equal(5, PlayerPrefs.GetInt("lives-total"));

        // With false as the second argument, the refused cost raises no NoMoreLivesEvent; with the
        // default, the event fires once. In both cases no change is raised and lives stay at 5.
        Assert.False(lives.ConsumeLevelCost(Level("x", 6), false));
        Assert.Equal(0, noLives);
        Assert.False(lives.ConsumeLevelCost(Level("x", 6)));
        Assert.Equal((1, 3, 5), (noLives, changes.Count, lives.Lives));
    }

    private static ExtraLivesManager Refill(int lives, long dueIn)
    {
        // Boots with a saved lives total and a next-life due date dueIn ticks from now, stored as
        // a string; a negative dueIn puts the due date in the past.
        Harness.Boot(P("lives-total", lives, "date-for-next-life", (DateTime.UtcNow.Ticks + dueIn).ToString()));
        var refill = Resources.Load<ExtraLivesManager>("Settings/Extra Lives Manager");
        refill.Initialise();
        return refill;
    }

    /// <summary>
    /// Ticks left until the next life; it is positive while the due date lies ahead.
    /// </summary>
    private static long DueIn => ObscuredPrefs.GetLong("date-for-next-life") - DateTime.UtcNow.Ticks;

    [Fact]
    public void UpdateTimeGrantsOneLifePerCallAndTheTimerStartsWhenLivesDropFromFull()
    {
        var refill = Refill(2, Delay);
        // Backdates the due date by three delays (30 minutes overdue). One UpdateTime still adds
        // one life only, 2 to 3, and restarts the timer a full Delay from now.
        Harness.Set(refill, "_dateInTicksForNextLife", DateTime.UtcNow.Ticks - 3 * Delay);
        refill.UpdateTime();
        Assert.Equal(3, LivesManager.Instance.Lives);
        Assert.InRange(DueIn, Delay - Slack, Delay);

        // Full lives and no saved due date: the first consume, which drops lives below full,
        // starts the timer, and the second consume leaves that due date unchanged.
        Refill(5, -Delay);
        PlayerPrefs.DeleteKey("date-for-next-life");
        LivesManager.Instance.ConsumeLives(1);
        Assert.InRange(DueIn, Delay - Slack, Delay);
        long due = ObscuredPrefs.GetLong("date-for-next-life");
        LivesManager.Instance.ConsumeLives(1);
        Assert.Equal(due, ObscuredPrefs.GetLong("date-for-next-life"));
    }

    [Fact]
    public void AchievementTiersPickTheLastTierMetAndPayItsReward()
    {
        Harness.Boot();
        LevelReward reward = LevelRewardsSettings.Instance.LevelAchievements["desert-1"]; // the shipped tiers: 60 s, then 30 s

        // Read as ticks, 450000000 is 45 s. That meets the 60 s tier but not the 30 s one, so the
        // result is the first of two tiers, 0.5, which pays 30.
        Assert.Equal(0.5f, reward.GetAchievementPercentageForTime(450000000L));
        Assert.Equal(30, reward.GetRewardForAchievement(0.5f));
        Assert.Equal(1f, reward.GetAchievementPercentageForTime(20000000L)); // a faster run: the later, larger reward
        Assert.Equal(50, reward.GetRewardForAchievement(1f));
        // 70 s meets no tier, so the result is 0 and the reward is the default currency.
        Assert.Equal(0f, reward.GetAchievementPercentageForTime(700000000L));
        Assert.Equal(reward.DefaultCurrencyEarned, reward.GetRewardForAchievement(0f));
    }
}
