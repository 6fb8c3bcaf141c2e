// Jobs 2-9 (play, ride, checkpoints, crash, restart, finish, pause, skip) driven through the Player,
// then the rules and branches they rest on.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// The timer stays at zero until the first throttle, so the 1 s wait after Play does not count.
    /// </summary>
    private const string Start = "tap Play\nwait 1\n";
    /// <summary>
    /// Ending this gives about 1.5 s on the timer: 1 s held plus the 0.5 s wait.
    /// </summary>
    private const string Throttle = "press Throttle\nwait 1\nrelease Throttle\nwait 0.5\n";
    /// <summary>
    /// Ride must begin with Throttle, because Ride.Substring(Throttle.Length) cuts it off to leave
    /// only the triggers.
    /// </summary>
    private const string Ride = Throttle + "trigger Checkpoint 1 | Body\ntrigger Checkpoint 2a | Body\ntrigger Finish | Body\nwait 0.5\n";
    private const string Escape = "press Escape\nwait 0.1\nrelease Escape\nwait 0.5\n";

    /// <summary>What each run of the command printed, in order.</summary>
    private static string[] All(string output, string command) =>
        output.Split("\n> ").Where(b => (b + "\n").StartsWith(command + "\n")).ToArray();

    private static string After(string output, string command) => Harness.After(output, command);

    /// <summary>
    /// Only the first run of the command counts. If the command never ran, IndexOf gives -1 and
    /// Substring throws, which fails the test.
    /// </summary>
    private static string Before(string output, string command) => output.Substring(0, output.IndexOf("> " + command + "\n"));

    /// <summary>
    /// The pattern needs exactly two decimals.
    /// </summary>
    private static float Timer(string shown) => float.Parse(Regex.Match(shown, @"timer (\d+\.\d\d)").Groups[1].Value, CultureInfo.InvariantCulture);

    /// <summary>A vector `inspect` printed after the label ("velocity", "angular velocity").</summary>
    private static float[] Vec(string inspected, string label) =>
        Regex.Match(inspected, " " + label + @" \(([^)]*)\)").Groups[1].Value.Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>
    /// The saved value is itself a JSON string holding the array, so it is parsed a second time.
    /// </summary>
    private static JArray Splits(string prefs) => JArray.Parse((string)Harness.Saved(prefs)["desert-1-checkpoint-times"]);

    /// <summary>
    /// Rows 0, 1 and 2 hold one split each, except row 1, which has columns 0 and 1 for Checkpoint
    /// 2a and 2b. Doubled braces are literal JSON braces. The invariant culture keeps '.' as the
    /// decimal mark whatever the machine's locale.
    /// </summary>
    private static string Best(float cp1, float cp2a, float cp2b, float finish) =>
        FormattableString.Invariant($"[{{\"Row\":0,\"Column\":0,\"Seconds\":{cp1}}},{{\"Row\":1,\"Column\":0,\"Seconds\":{cp2a}}},{{\"Row\":1,\"Column\":1,\"Seconds\":{cp2b}}},{{\"Row\":2,\"Column\":0,\"Seconds\":{finish}}}]");

    [Fact]
    public void PlayChargesALifeShowsLoadingAndAnInterstitialUnlessHidden()
    {
        // Desert 2 is open, so Skip loads it straight away.
        string prefs = Harness.Prefs(new JObject { ["desert-2"] = "\"Open\"" });
        string output = Harness.Play("tap Play\ntap Play\ninspect Loading Text\nwait 1\ntap Skip\nwait 2\n" + Escape +
                                     "tap Pause Menu\nwait 3\ntap Play\nwait 2", prefs);

        Assert.Contains("Interstitial ad not ready yet.", All(output, "tap Play")[0]);
        Assert.Contains("Loading Text (active)", After(output, "inspect Loading Text"));
        Assert.Contains("Scene: Desert 1", Before(output, "tap Skip"));
        // The tutorial level hides the next load's ad; leaving the next level shows one, and the
        // cooldown holds the following load's.
        Assert.Contains("Scene: Desert 2", Before(output, "press Escape"));
        Assert.Contains("Ads: interstitial shown", After(output, "tap Pause Menu"));
        // Three loads happen, but only one interstitial is shown.
        Assert.Single(Regex.Matches(output, "interstitial shown"));
        Assert.Contains("Scene: Desert 2", After(output, "wait 2"));
        Assert.Equal(2, (int)Harness.Saved(prefs)["lives-total"]);
    }

    [Fact]
    public void LockedLevelOrCollectionAndTooFewLivesAreRefusedAndBoughtLivesStartTheLevel()
    {
        string prefs = Harness.Prefs(new JObject { ["forest-1"] = "\"Open\"", ["lives-total"] = 0 });
        // Forest-1 is open, but its collection is not, so tapping it asks to unlock Forest. Play
        // with 0 lives offers the Lives Pack.
        string output = Harness.Play("tap Level desert-2\ntap Level forest-1\nshow\ntap Reject Button\ntap Play\nwait 1\nshow\n" +
                                     "tap Accept Button\nwait 2", prefs);

        string[] shown = All(output, "show");
        Assert.Contains("Locked Level Hint: This level is locked", shown[0]);
        Assert.Contains("Title: Unlock Forest", shown[0]);
        Assert.Contains("Title: Lives Pack", shown[1]);
        Assert.Contains("lives ♥0 ", shown[1]);
        // Nothing loads until the pack is bought.
        Assert.DoesNotContain("Scene: Desert", Before(output, "tap Accept Button"));
        Assert.Contains("Scene: Desert 1", output);
        JObject saved = Harness.Saved(prefs);
        Assert.Equal(50, (int)saved["currency-total"]);
        Assert.Equal(4, (int)saved["lives-total"]); // 5 bought, 1 charged
        Assert.Equal("desert-1", (string)saved["lastPlayedLevelId"]); // recorded by the pending level's start
    }

    [Fact]
    public void FirstThrottleStartsTimerAndEngineThenBrakeLeanAndJumpDriveTheBikeAHeldJumpHopsOnce()
    {
        string output = Harness.Play(Start + "press Lean Back\nwait 0.3\nrelease Lean Back\nwait 0.5\ninspect Bike Body\n" +
                                     "press Throttle\nwait 0.5\nrelease Throttle\ninspect Rear Wheel\ninspect Engine Sound\nshow\n" +
                                     "press Brake\nwait 1\ninspect Rear Wheel\nrelease Brake\nwait 0.5\n" +
                                     "press Lean Back\nwait 0.3\nrelease Lean Back\nwait 0.5\ninspect Bike Body\n" +
                                     "press Lean Forward\nwait 0.6\nrelease Lean Forward\nwait 0.5\ninspect Bike Body\n" +
                                     "collide Front Wheel | Ground\npress Jump\nwait 0.1\nrelease Jump\ninspect Bike Body\n" +
                                     "collide Rear Wheel | Ground\npress Jump\nwait 0.1\ninspect Bike Body\nwait 0.4\ninspect Bike Body\n" +
                                     "separate Rear Wheel | Ground\nwait 1.5\ninspect Bike Body\nrelease Jump\npush Bike Body 10 0\nwait 0.1\ninspect Sparks");

        string[] body = All(output, "inspect Bike Body"), wheel = All(output, "inspect Rear Wheel");
        // Before the first throttle a lean is ignored; the throttle starts the engine once.
        Assert.Equal(0f, Vec(body[0], "angular velocity")[2]);
        Assert.DoesNotContain("Engine_Running", Before(output, "press Throttle"));
        Assert.Single(Regex.Matches(output, "Wwise PostEvent Engine_Running on Engine Sound"));
        Assert.True(Vec(wheel[0], "angular velocity")[2] < 0f);
        Assert.True(Timer(After(output, "show")) > 0.4f);
        // After a second of braking, the rear wheel spins at less than a tenth of its throttle
        // spin.
        Assert.True(Math.Abs(Vec(wheel[1], "angular velocity")[2]) < Math.Abs(Vec(wheel[0], "angular velocity")[2]) / 10f);
        float back = Vec(body[1], "angular velocity")[2];
        Assert.True(back > 0f && Vec(body[2], "angular velocity")[2] < back);
        // A jump needs the rear wheel grounded; held, it hops once (still grounded, then in the air).
        Assert.Equal(0f, Vec(body[3], "velocity")[1]);
        Assert.True(Vec(body[4], "velocity")[1] > 0f);
        Assert.Equal(Vec(body[4], "velocity")[1], Vec(body[5], "velocity")[1]);
        // The jump is still held after the wheel leaves the ground, and no second hop follows.
        Assert.Equal(Vec(body[4], "velocity")[1], Vec(body[6], "velocity")[1]);
        // RPM follows the acceleration time from the 1000 idle; sparks follow the speed (rate 2 per unit).
        Assert.True(float.Parse(Regex.Match(After(output, "inspect Engine Sound"), @"RPM on Engine Sound = (\d+)").Groups[1].Value) > 1000f);
        // A push of 10 along x gives 10 × 2 = 20.
        Assert.Contains("emission on rate 20", After(output, "inspect Sparks"));

        // Sparks with no bike in their hierarchy emit nothing and raise nothing.
        Harness.Boot();
        new GameObject("Loose Sparks", typeof(ParticleSystem), typeof(SparksEffect));
        // Console output is captured so that a logged exception can be seen. The finally restores
        // it for later output.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Harness.Wait(0.1f);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.DoesNotContain("Exception", log.ToString());
    }

    [Fact]
    public void CheckpointRowDisablesTogetherRecordsItsSplitShowsTheDeltaSwitchesItsFlag()
    {
        // The timer starts at the first throttle, so Checkpoint 1 comes at about 1.5 s. Against a
        // 0.5 s best that gives +1.xx. Checkpoint 2a comes at about the same time, which against 5
        // s gives roughly -3.5.
        string prefs = Harness.Prefs(new JObject { ["desert-1-checkpoint-times"] = Best(0.5f, 5f, 9f, 20f) });
        string output = Harness.Play(Start + Throttle + "inspect Checkpoint 1 Flag\ntrigger Checkpoint 1 | Body\n" +
                                     "inspect Checkpoint 1 Flag\ninspect Checkpoint Delta\nshow\n" +
                                     "trigger Checkpoint 2a | Body\ntrigger Checkpoint 2b | Body\ninspect Checkpoint Delta\nshow\ntrigger Finish | Body", prefs);

        string[] flag = All(output, "inspect Checkpoint 1 Flag"), delta = All(output, "inspect Checkpoint Delta"), shown = All(output, "show");
        Assert.Contains("animator Idle=True", flag[0]);
        Assert.Contains("animator Idle=False", flag[1]);
        Assert.Matches(@"Checkpoint Delta: \+\d\.\d\ds", shown[0]);
        Assert.Contains("RGBA(1.000, 0.000, 0.000", delta[0]);
        Assert.Matches(@"Checkpoint Delta: -[34]\.\d\ds", shown[1]);
        Assert.Contains("RGBA(0.000, 1.000, 0.000", delta[1]);
        JArray splits = Splits(prefs);
        // Triggering 2a disables the whole of row 1, so the 2b trigger right after it records no
        // split.
        Assert.Contains(splits, s => (int)s["Row"] == 1 && (int)s["Column"] == 0);
        Assert.DoesNotContain(splits, s => (int)s["Column"] == 1);

        // A row or zone left unassigned is passed over: the zone beside it still finishes.
        Harness.Boot();
        var manager = new GameObject("Checkpoints").AddComponent<CheckpointManager>();
        var zone = new GameObject("Finish", typeof(BoxCollider)).AddComponent<TriggerZone>();
        // The row type is private and nested, so it is reached by reflection. The true argument
        // lets Activator use its non-public constructor.
        Type rowType = typeof(CheckpointManager).GetNestedType("CheckpointTriggers", BindingFlags.NonPublic);
        Array rows = Array.CreateInstance(rowType, 2);
        // Only the second row is filled. Row 0 and the row's zone 0 stay null.
        rows.SetValue(Activator.CreateInstance(rowType, true), 1);
        Harness.Set(rows.GetValue(1), "_triggerZones", new TriggerZone[] { null, zone });
        Harness.Set(manager, "_checkpoints", rows);
        int finished = 0;
        manager.OnLastCheckpointReached.AddListener((sender, args) => finished++);
        manager.InitializeCheckpoints(new GameObject("Timer").AddComponent<Timer>(), WorldSettings.Instance.LevelCollections[0].Levels[0]);
        // The zone's event is raised directly; no physics contact runs.
        zone.OnTriggerEntered.Invoke(zone, zone.GetComponent<Collider>());
        Assert.Equal(1, finished);
    }

    [Fact]
    public void AnEqualSplitShowsWhiteAFasterRunIsSavedWholeAndASlowerOneIsNot()
    {
        string prefs = Harness.Prefs();
        // There are four rides. The first sets the best. The second is identical. The third holds
        // the throttle and passes only 2b. The fourth idles 2 s before riding, so it is slower.
        string output = Harness.Play(Start + Ride + "tap Replay\nwait 2\n" + Ride + "inspect Checkpoint Delta\nshow\n" +
                                     "tap Replay\nwait 2\npress Throttle\nwait 0.5\ntrigger Checkpoint 2b | Body\ntrigger Finish | Body\nwait 0.5\n" +
                                     "tap Replay\nwait 2\npress Throttle\nwait 2\n" + Ride, prefs);

        Assert.Contains("Checkpoint Delta: +0.00s", After(output, "show"));
        Assert.Contains("RGBA(1.000, 1.000, 1.000", After(output, "inspect Checkpoint Delta"));
        Assert.Contains("No delta to calculate.", After(output, "trigger Checkpoint 2b | Body")); // not in the best run
        // The best run is the fast one through 2b alone, with no split at checkpoint 1.
        JArray splits = Splits(prefs);
        // The best comes from the 2b-only run alone, with no row 0 split and no row 1 split from
        // the earlier runs.
        Assert.Equal(new[] { 1, 2 }, splits.Select(s => (int)s["Row"]));
        Assert.True((float)splits[1]["Seconds"] < 1f);
    }

    [Fact]
    public void BodyHitCrashesOncePausesTimerCountsADeathSavedOnSceneChangeRagdollsUnlessNoRagdoll()
    {
        string prefs = Harness.Prefs();
        string output = Harness.Play(Start + Throttle + "trigger Rock | Body\ntrigger Rock | Body\nshow\nwait 0.5\nshow\ntap Crash Restart\nwait 0.5\n" +
                                     "trigger Spikes | Body\nshow\ntap Crash Restart\nwait 0.5\n" + Escape + "tap Pause Menu\nwait 2\n" +
                                     Start + Ride + "trigger Spikes | Body\nwait 0.5\nshow", prefs);

        string[] shown = All(output, "show");
        Assert.Contains("screen Crash Screen", shown[0]);
        // The second Rock hit lands while the bike is already crashed.
        Assert.Contains("Death Count: 1", shown[0]); // the second hit while crashed counts none
        // The 0.5 s wait between the two shows adds nothing, so the crash paused the timer.
        Assert.Equal(Timer(shown[0]), Timer(shown[1]));
        Assert.Contains("Death Count: 2", shown[2]);
        Assert.Contains("Ragdoll enabled on", Before(output, "show"));
        Assert.Single(Regex.Matches(output, "Ragdoll enabled")); // the first Rock hit only; Spikes are NoRagdoll
        // The deaths are written as a string.
        Assert.Equal("2", (string)Harness.Saved(prefs)["desert-1-deaths"]);
        // A hit after the finish keeps the game-over screen.
        Assert.Contains("screen Game Over Screen", shown[3]);
        Assert.DoesNotContain("screen Crash Screen", shown[3]);
    }

    [Fact]
    public void RestartPressRespawnsAtTheCheckpointTimerResumedADoublePressRestartsTheLevel()
    {
        string output = Harness.Play(Start + Throttle + "trigger Checkpoint 1 | Body\ntrigger Rock | Body\n" +
                                     "press Restart\nrelease Restart\nwait 0.5\nshow\ninspect Bike\ntrigger Rock | Body\n" + Escape + "show\n" +
                                     "press Restart\nrelease Restart\npress Restart\nrelease Restart\nwait 0.5\nshow\ninspect Checkpoint 1 Flag");

        string[] shown = All(output, "show");
        // This is about 1.5 s before the crash plus 0.5 s after the respawn. It is above 1.6, so
        // the timer was neither reset nor left paused.
        Assert.True(Timer(shown[0]) > 1.6f);
        Assert.Contains("position (50.00, 0.00, 0.00)", After(output, "inspect Bike"));
        Assert.DoesNotContain("Crash Screen", shown[1]);
        Assert.True(Timer(shown[1]) > Timer(shown[0]));
        // A double press restarts the level: the timer goes back to zero and the checkpoint flag
        // is idle again.
        Assert.Contains("timer 0.00", shown[2]);
        Assert.Contains("animator Idle=True", After(output, "inspect Checkpoint 1 Flag"));
    }

    [Fact]
    public void RestartWithoutACheckpointRestartsTheLevelAndRestartKeysAreIgnoredOnGameOver()
    {
        string output = Harness.Play(Start + Throttle + "press Restart\nrelease Restart\nwait 0.5\nshow\n" + Ride +
                                     "press Restart\nrelease Restart\nwait 0.5\nshow");

        string[] shown = All(output, "show");
        Assert.Contains("timer 0.00", shown[0]);
        Assert.Contains("screen Game Over Screen", shown[1]);
        // The restart after the finish was ignored, so the run's time is still shown.
        Assert.True(Timer(shown[1]) > 1f);
    }

    [Fact]
    public void FinishShowsTimesRewardSavesProgressCollectsOnceReplaysFreeGoesOn()
    {
        string prefs = Harness.Prefs();
        string output = Harness.Play(Start + Ride + "show\ninspect Achievement\ntap Collect\ntap Collect\ntap Replay\nwait 2\nshow\n" + Ride +
                                     "tap Next Level\nwait 2\n" + Ride + "tap Game Over Menu\nwait 2", prefs);

        string[] shown = All(output, "show"), waits = All(output, "wait 2");
        Assert.Matches(@"Current Time: Time 00:01\.\d\d", shown[0]);
        Assert.Matches(@"Best Time: Best 00:01\.\d\d", shown[0]);
        Assert.Contains("Reward: Earned 50$ / First play bonus 10$", shown[0]);
        // The game-over sequence runs: its start shows the banner; the achievement animator is set.
        Assert.Contains("Ads: banner shown", output);
        Assert.Contains("achievement=1", After(output, "inspect Achievement"));
        // Replay leaves the lives as they were.
        Assert.Contains("lives ♥4 ", shown[1]);
        Assert.Contains("Scene: Desert 2", waits[1]);
        Assert.Contains("Scene: Main Menu", waits[2]);
        JObject saved = Harness.Saved(prefs);
        Assert.Equal(160, (int)saved["currency-total"]);
        Assert.Equal(3, (int)saved["lives-total"]);
        Assert.Equal("\"Completed\"", (string)saved["desert-1"]);
        Assert.Equal("\"Open\"", (string)saved["desert-3"]);
        // Ride passes 1, 2a and the finish, so there are three splits and none for 2b.
        Assert.Equal(3, Splits(prefs).Count);

        // Fast within a unit of the death point, the bike stops, never goes back, and the sequence goes on;
        // so it does for a bike that stopped short of the point.
        Harness.Boot();
        var bikeObject = new GameObject("Bike");
        // The object stays inactive, so Unity never calls the bike's Awake or updates. The
        // sequence moves the body through the fields set here.
        bikeObject.SetActive(false);
        var bike = bikeObject.AddComponent<BikeController>();
        var body = new GameObject("Body").AddComponent<Rigidbody>();
        Harness.Set(bike, "_body", body);
        Harness.Set(bike, "_frontWheel", new GameObject("Front").AddComponent<Rigidbody>());
        Harness.Set(bike, "_backWheel", new GameObject("Back").AddComponent<Rigidbody>());
        var deathPoint = new GameObject("Death Point").transform;
        deathPoint.position = new Vector3(0.9f, 0f, 0f);
        var sequence = Harness.Add<GameOverSequence>(new GameObject("Sequence"), "_deathPoint", deathPoint, "_bikeController", bike);
        int reached = 0;
        Harness.Get<UnityEngine.Events.UnityEvent>(sequence, "_onDeathPositionReached").AddListener(() => reached++);
        body.velocity = new Vector3(20f, 0f, 0f);
        sequence.MoveBikerToDeathPoint();
        Harness.Wait(1f);
        Assert.Equal(1, reached);
        // The body stops between its start and the point: it does not overshoot it and does not go
        // back.
        Assert.InRange(body.position.x, 0f, 0.9f);
        Assert.Equal(0f, body.velocity.x);
        Assert.True(body.isKinematic);
        // The body is now kinematic and still, and the point is 10 units ahead, so this covers a
        // bike that stopped short.
        deathPoint.position = new Vector3(10f, 0f, 0f);
        sequence.MoveBikerToDeathPoint();
        Harness.Wait(1f);
        Assert.Equal(2, reached);
    }

    [Fact]
    public void ASlowerReplayOfACompletedLevelShowsTheSavedBestAndNoFirstPlayBonus()
    {
        // 60 frames from the first throttle: 0.9999997 s, whose hundredths round up into the seconds.
        string output = Harness.Play(Start + "press Throttle\nwait 0.9833\n" + Ride.Substring(Throttle.Length) + "show", Harness.Prefs(new JObject
        {
            ["desert-1"] = "\"Completed\"", ["desert-2"] = "\"Open\"", ["desert-1-checkpoint-times"] = Best(0.3f, 0.4f, 0.4f, 0.5f),
        }));

        Assert.Contains("Current Time: Time 00:01.00", After(output, "show"));
        // The slower current run leaves the saved best standing.
        Assert.Contains("Best Time: Best 00:00.50", After(output, "show"));
        // The line ends right after 50$, so no first-play bonus follows.
        Assert.Contains("Reward: Earned 50$\n", After(output, "show"));
    }

    [Fact]
    public void EscapePausesFreezingTimeAndResumesAndOnGameOverReturnsToTheMenu()
    {
        string output = Harness.Play(Start + Throttle + Escape + "show\nwait 0.5\nshow\n" + Escape + "show\n" + Ride + Escape + "wait 2");

        string[] shown = All(output, "show");
        Assert.Contains("time scale 0", shown[0]);
        Assert.Contains("screen Pause Screen", shown[0]);
        Assert.Equal(Timer(shown[0]), Timer(shown[1]));
        Assert.Contains("time scale 1", shown[2]);
        Assert.True(Timer(shown[2]) > Timer(shown[1]));
        // Only the output after the last Escape, which comes after the finish, is checked.
        Assert.Contains("Scene: Main Menu", output.Substring(output.LastIndexOf("> press Escape")));
    }

    [Fact]
    public void SkipGoesStraightToAnUnlockedNextLevelElseShowsTheSkipScreen()
    {
        // Without prefs Desert 2 is locked, so Skip shows its screen, and Skip Back returns to the
        // game.
        string locked = Harness.Play(Start + "tap Skip\nshow\ntap Skip Back\nshow");
        string open = Harness.Play(Start + "tap Skip\nwait 2", Harness.Prefs(new JObject { ["desert-2"] = "\"Open\"" }));

        Assert.Contains("screen Skip Level Screen", All(locked, "show")[0]);
        Assert.Contains("screen In Game Screen", All(locked, "show")[1]);
        Assert.Contains("Scene: Desert 2", After(open, "wait 2"));
    }
}
