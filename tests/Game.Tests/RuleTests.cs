// Rule tests on the classes in this process: level locks, level loading, lives, checkpoints, bike input.
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Rewired;
using UnityEngine;
using Xunit;
using A = LevelCollectionAccessibility;

public class RuleTests
{
    private const long Delay = 6000000000L, Slack = 50000000L; // ticks per life (10 min); 5 s

    private static Dictionary<string, object> P(params object[] p) =>
        Enumerable.Range(0, p.Length / 2).ToDictionary(i => (string)p[2 * i], i => p[2 * i + 1]);

    private static T With<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
            Harness.Set(target, (string)fields[i], fields[i + 1]);
        return target;
    }

    private static LevelData Level(string id, int cost = 1) => With(new LevelData(), "_uniqueId", id, "_costToPlay", cost);

    private static LevelCollection Collection(string id, A rule, bool open, int count)
    {
        var c = With(new LevelCollection(), "_uniqueId", id, "_levelAccessibility", rule, "_startUnlocked", open,
            "_levels", Enumerable.Range(1, count).Select(i => Level(id + "-" + i)).ToList());
        c.Initialize();
        return c;
    }

    private static string Locks(LevelCollection c) => string.Concat(c.Levels.Select(l => l.Completed ? "C" : l.Locked ? "L" : "O"));

    [Fact]
    public void CollectionRulesSetLevelLocksAndUnlockOpensWhatTheRuleAllows()
    {
        Harness.Boot(P("l", "\"Open\"", "s-1", "\"Completed\"", "s-3", "\"Completed\""));

        Assert.Equal("OO", Locks(Collection("a", A.AllLevelsOpen, true, 2)));
        var allLocked = Collection("l", A.AllLevelsLocked, false, 2); // saved Open beats the default
        Assert.Equal((false, "LL"), (allLocked.Locked, Locks(allLocked)));
        var sequential = Collection("s", A.LevelUnlockedOnPreviousLevelCompletion, true, 3);
        Assert.Equal("COC", Locks(sequential)); // s-2 follows a completed s-1; saved s-3 beats its default

        var locked = Collection("k", A.LevelUnlockedOnPreviousLevelCompletion, false, 2);
        Assert.Equal("LL", Locks(locked));
        locked.Unlock();
        Assert.Equal((false, "OL"), (locked.Locked, Locks(locked)));
        Assert.Equal("\"Open\"", PlayerPrefs.GetString("k"));
    }

    [Fact]
    public void CompletingUnlocksTheNextOnlyInSequenceAndNextLevelWraps()
    {
        Harness.Boot();
        var sequential = Collection("s", A.LevelUnlockedOnPreviousLevelCompletion, true, 3);
        var allLocked = Collection("l", A.AllLevelsLocked, true, 2);
        LevelData first = sequential.Levels[0], last = sequential.Levels[2];

        Assert.True(sequential.CompleteLevel(first));
        Assert.Equal("COL", Locks(sequential));
        Assert.Same(sequential.Levels[1], sequential.LastUnlockedLevel);
        Assert.False(sequential.CompleteLevel(first));
        Assert.False(sequential.CompleteLevel(allLocked.Levels[0]));
        Assert.True(sequential.CompleteLevel(last));
        Assert.Equal("COC", Locks(sequential));
        Assert.True(allLocked.CompleteLevel(allLocked.Levels[0]));
        Assert.Equal("CL", Locks(allLocked));

        Assert.Same(last, sequential.GetNextLevel(sequential.Levels[1]));
        Assert.Same(first, sequential.GetNextLevel(last));
        Assert.Same(first, sequential.GetNextLevel(allLocked.Levels[0]));
        Assert.Null(sequential.GetNextLevel(null));
    }

    [Fact]
    public void LevelManagerRefusesLockedLevelsLockedCollectionsAndUnknownIdsWithoutCharging()
    {
        Harness.Boot(P("forest-1", "\"Open\""));
        var manager = LevelManager.Instance;
        var seen = new List<string>();
        manager.AttemptingToPlayLockedLevelEvent.AddListener(l => seen.Add(l.UniqueId));
        manager.AttemptingToPlayLockedCollectionEvent.AddListener(c => seen.Add(c.UniqueId));
        manager.OnLevelWillLoad += l => seen.Add("load " + l.UniqueId);

        manager.LoadLevel("desert-2");
        manager.LoadLevel("forest-1");
        manager.LoadLevel("nowhere-1");

        Assert.Equal(new[] { "desert-2", "forest" }, seen);
        Assert.Equal(5, LivesManager.Instance.Lives);
    }

    [Fact]
    public void TooFewLivesKeepsTheLevelPendingUntilLivesGoUpUnlessCleared()
    {
        Harness.Boot(P("lives-total", 0));
        var manager = LevelManager.Instance;
        var lives = LivesManager.Instance;
        int noLives = 0;
        var loaded = new List<string>();
        lives.NoMoreLivesEvent.AddListener(() => noLives++);
        manager.OnLevelWillLoad += l => loaded.Add(l.UniqueId);

        manager.LoadLevel("desert-1");
        manager.ClearPendingLifeLevel();
        lives.AddLives(1);
        Assert.Equal((1, 0, 1), (noLives, loaded.Count, lives.Lives));

        lives.ConsumeLives(1);
        manager.LoadLevel("desert-1");
        Assert.Empty(loaded);
        lives.AddLives(3); // the pending level takes its life on the first step and keeps it
        Assert.Equal((2, "desert-1"), (lives.Lives, loaded.Single()));
        Assert.Equal("desert-1", PlayerPrefs.GetString("lastPlayedLevelId"));
    }

    [Fact]
    public void CompleteLevelMovesToTheNextLevelThenToTheNextCollectionAfterTheLast()
    {
        Harness.Boot(P("desert-1", "\"Completed\"", "desert-2", "\"Open\"", "lastPlayedLevelId", "desert-2"));
        var manager = LevelManager.Instance;
        var completed = new List<string>();
        manager.OnLevelCollectionCompleted += c => completed.Add(c.UniqueId);

        manager.CompleteLevel();
        Assert.Equal(("desert-3", false), (manager.CurrentLevelData.UniqueId, manager.CurrentLevelData.Locked));
        Assert.Equal("desert-3", PlayerPrefs.GetString("lastPlayedLevelId"));
        Assert.Empty(completed);

        manager.CompleteLevel();
        Assert.Equal(new[] { "desert" }, completed);
        Assert.Equal(("forest", "forest-1"), (manager.CurrentLevelCollection.UniqueId, manager.CurrentLevelData.UniqueId));
    }

    [Fact]
    public void ReloadLevelReplaysTheLastLevelWithoutChargingALife()
    {
        Harness.Boot();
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

        lives.AddLives(3);
        Assert.Equal(new[] { "2>3", "3>4", "4>5" }, changes);
        Assert.Equal(5, PlayerPrefs.GetInt("lives-total"));

        Assert.False(lives.ConsumeLevelCost(Level("x", 6), false));
        Assert.Equal(0, noLives);
        Assert.False(lives.ConsumeLevelCost(Level("x", 6)));
        Assert.Equal((1, 3, 5), (noLives, changes.Count, lives.Lives));
    }

    private static ExtraLivesManager Refill(int lives, long dueIn)
    {
        Harness.Boot(P("lives-total", lives, "date-for-next-life", (DateTime.UtcNow.Ticks + dueIn).ToString()));
        var refill = Resources.Load<ExtraLivesManager>("Settings/Extra Lives Manager");
        refill.Initialise();
        return refill;
    }

    private static long DueIn => ObscuredPrefs.GetLong("date-for-next-life") - DateTime.UtcNow.Ticks;

    [Fact]
    public void TimeAwayGrantsOnePlusOverdueDelaysCappedAndKeepsTheRemainder()
    {
        Refill(1, -5 * Delay / 2);
        Assert.Equal(4, LivesManager.Instance.Lives);
        Assert.InRange(DueIn, Delay / 2 - Slack, Delay / 2);

        Refill(1, -10 * Delay);
        Assert.Equal(5, LivesManager.Instance.Lives);

        Refill(7, -10 * Delay).UpdateTime(); // above the maximum after a lives pack
        Assert.Equal(7, LivesManager.Instance.Lives);
    }

    [Fact]
    public void UpdateTimeGrantsOneLifePerCallAndTheTimerStartsWhenLivesDropFromFull()
    {
        var refill = Refill(2, Delay);
        Harness.Set(refill, "_dateInTicksForNextLife", DateTime.UtcNow.Ticks - 3 * Delay);
        refill.UpdateTime();
        Assert.Equal(3, LivesManager.Instance.Lives);
        Assert.InRange(DueIn, Delay - Slack, Delay);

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

        Assert.Equal(0.5f, reward.GetAchievementPercentageForTime(450000000L));
        Assert.Equal(30, reward.GetRewardForAchievement(0.5f));
        Assert.Equal(1f, reward.GetAchievementPercentageForTime(20000000L)); // a faster run: the later, larger reward
        Assert.Equal(50, reward.GetRewardForAchievement(1f));
        Assert.Equal(0f, reward.GetAchievementPercentageForTime(700000000L));
        Assert.Equal(reward.DefaultCurrencyEarned, reward.GetRewardForAchievement(0f));
    }

    [Fact]
    public void CheckpointsKeepTheBestRunAndReportDeltasPerZone()
    {
        Harness.Boot();
        var manager = new GameObject("Checkpoints").AddComponent<CheckpointManager>();
        var timer = new GameObject("Timer").AddComponent<Timer>();
        var body = new GameObject("Body", typeof(BoxCollider));
        var zones = new[] { "1", "2a", "2b", "Finish" }.Select(n => new GameObject(n, typeof(BoxCollider)).AddComponent<TriggerZone>()).ToArray();
        Type rowType = typeof(CheckpointManager).GetNestedType("CheckpointTriggers", System.Reflection.BindingFlags.NonPublic);
        var rows = Array.CreateInstance(rowType, 3);
        foreach (var (i, row) in new[] { (0, zones[..1]), (1, zones[1..3]), (2, zones[3..]) })
            rows.SetValue(With(Activator.CreateInstance(rowType, true), "_triggerZones", row), i);
        Harness.Set(manager, "_checkpoints", rows);
        var reached = new List<string>();
        string Report(CheckpointReachedEventArgs e) => FormattableString.Invariant($"{e.BestTime}{(e.IsFirstTime ? "!" : "")}");
        manager.OnCheckpointReached.AddListener((s, e) => reached.Add(Report(e)));
        manager.OnLastCheckpointReached.AddListener((s, e) => reached.Add("end " + Report(e)));
        manager.InitializeCheckpoints(timer, Level("c-1"));
        void Enter(int zone, float seconds)
        {
            Harness.Set(timer, "_elapsedSeconds", seconds);
            Engine.Trigger(zones[zone].gameObject, body);
        }

        Collider twoA = zones[1].GetComponent<Collider>();
        Enter(0, 3f);
        Enter(2, 6f);
        Assert.False(twoA.enabled);
        Enter(1, 7f); // disabled with its row: no entry
        Enter(3, 10f);
        Assert.Equal((3, 10f), (manager.NumberOfCheckpointActivated, new CheckpointTimes("c-1").GetBestTimeInSeconds()));

        manager.ResetCheckpoints();
        Assert.True(twoA.enabled);
        Enter(0, 2f);
        Enter(1, 5f);
        Enter(3, 12f);
        Assert.Equal(10f, new CheckpointTimes("c-1").GetBestTimeInSeconds());

        manager.ResetCheckpoints();
        Enter(3, 8f);
        Assert.Equal((1, 8f), (manager.NumberOfCheckpointActivated, new CheckpointTimes("c-1").GetBestTimeInSeconds()));
        Assert.Equal(new[] { "-1!", "-1!", "end -1!", "3", "-1!", "end 10", "end 10" }, reached);
    }

    private static (BikeController, CustomController) Bike()
    {
        Harness.Boot();
        var bike = new GameObject("Bike").AddComponent<BikeController>();
        Transform Part(string name, float x)
        {
            Transform part = new GameObject(name).transform;
            part.position = new Vector3(x, 0f, 0f);
            return part;
        }
        With(bike, "_hips", Part("Hips", 0f), "_hipsBackPosition", Part("Back", -0.3f), "_hipsFrontPosition", Part("Front", 0.3f));
        foreach (var field in new[] { "_backWheel", "_frontWheel", "_body" })
            Harness.Set(bike, field, new GameObject(field, typeof(Rigidbody)).GetComponent<Rigidbody>());
        Harness.Wait(0.05f);
        return (bike, ReInput.players.GetPlayer(0).controllers.GetControllerWithTag<CustomController>("touch-controller"));
    }

    private static void Wheel(BikeController bike, bool rear, bool grounded) =>
        bike.HandleOnWheelContactChanged(bike, new WheelContactInfoEventArgs(rear, grounded));

    [Fact]
    public void FirstThrottleGatesTheOtherInputsAndHopNeedsAGroundedRearWheel()
    {
        var (bike, pad) = Bike();
        int first = 0, hops = 0;
        bike.OnFirstInput.AddListener(() => first++);
        bike.OnBikeHop.AddListener(() => hops++);
        void Throttle(float value)
        {
            pad.SetAxisValueById((int)DefaultActionId.Vertical, value);
            Harness.Wait(0.1f);
        }

        pad.SetAxisValueById((int)DefaultActionId.Horizontal, -1f);
        pad.SetButtonValueById((int)DefaultActionId.Jump, true);
        Throttle(0f);
        Assert.Equal((0, false, true), (first, bike.IsLeaningBack, bike.IsBraking));

        Throttle(1f);
        Assert.True(bike.IsAccelerating && bike.IsLeaningBack && !bike.IsBraking);
        Wheel(bike, false, true);
        Harness.Wait(0.1f);
        Assert.Equal((0, BikeController.JumpStates.None), (hops, bike.JumpState));

        Wheel(bike, true, true);
        Harness.Wait(0.1f);
        Assert.Equal((1, BikeController.JumpStates.JumpStarted), (hops, bike.JumpState));
        Assert.Equal(MotorcycleContactPoint.Rear | MotorcycleContactPoint.Front, bike.MotorcycleContactPoint);
        Wheel(bike, true, false);
        Assert.Equal(MotorcycleContactPoint.Front, bike.MotorcycleContactPoint);

        Throttle(0f);
        Throttle(1f);
        Assert.Equal(1, first);
    }

    [Fact]
    public void OnlyTheFirstCrashFiresAndAsksRagdollAndFinishCompletes()
    {
        var (bike, pad) = Bike();
        int crashes = 0, finishes = 0;
        bike.OnBikeCrashed.AddListener(() => crashes++);
        bike.OnCompletedLevel.AddListener(() => finishes++);
        bool Hit(string tag)
        {
            bool ragdoll = false;
            bike.HandleCollision(new GameObject(tag, typeof(BoxCollider)) { tag = tag }.GetComponent<Collider>(), ref ragdoll);
            return ragdoll;
        }

        pad.SetAxisValueById((int)DefaultActionId.Vertical, 1f);
        Harness.Wait(0.1f);
        Assert.False(Hit("Checkpoint") || Hit("Booster"));
        Assert.True(bike.IsUserControlled && crashes == 0);

        Assert.True(Hit("Untagged"));
        Assert.False(bike.IsUserControlled || bike.IsAccelerating);
        Assert.False(Hit("Untagged"));
        Assert.Equal(1, crashes);

        bike.ResetUserControlled();
        Assert.False(Hit("NoRagdoll"));
        Assert.Equal(2, crashes);

        bike.ResetUserControlled();
        Assert.False(Hit("Finish"));
        Assert.Equal((1, 2, false), (finishes, crashes, bike.IsUserControlled));
    }
}
