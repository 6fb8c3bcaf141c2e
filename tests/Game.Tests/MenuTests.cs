// Jobs 10-19 through the Player, then the skin and currency rules in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Alternating key, value; an odd count throws at pairs[i + 1], and a non-string key throws on
    /// the cast.
    /// </summary>
    private static Dictionary<string, object> P(params object[] pairs)
    {
        var values = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
            values[(string)pairs[i]] = pairs[i + 1];
        return values;
    }

    private static string Prefs(params object[] pairs) => Harness.Prefs(P(pairs));

    /// <summary>
    /// UTC ticks as text; a negative argument gives a time in the past.
    /// </summary>
    private static string Ticks(double minutesFromNow) => DateTime.UtcNow.AddMinutes(minutesFromNow).Ticks.ToString();

    /// <summary>
    /// Looks for the command only before "&gt; other"; if other never appears, Substring throws.
    /// </summary>
    private static string Before(string output, string command, string other) =>
        Harness.After(output.Substring(0, output.IndexOf("> " + other + "\n", StringComparison.Ordinal)), command);

    [Fact]
    public void FlipsAddToTheLevelsSavedCountsOnLeavingAndShowInTheMenu()
    {
        string prefs = Prefs("desert-1-stunts", "{\"Frontflips\":1,\"Backflips\":2}");
        // One turn leaning back, one leaning forward (7 rad/s), then paused and left.
        string output = Harness.Play("tap Play\nwait 2\npress Throttle\nwait 0.2\npress Lean Back\nwait 1.2\nrelease Lean Back\n" +
                                     "press Lean Forward\nwait 1.8\npress Escape\nwait 0.1\nrelease Escape\ntap Pause Menu\nwait 2\nshow", prefs);

        string menu = Harness.After(output, "show");
        // 1 and 2 saved, plus the one of each done here.
        Assert.Contains("Front Flips desert-1: 2\n", menu);
        Assert.Contains("Back Flips desert-1: 3\n", menu);
        Assert.Equal("{\"Frontflips\":2,\"Backflips\":3}", (string)Harness.Saved(prefs)["desert-1-stunts"]);

        // The counter saves when its scene is left, then is no longer called on later changes.
        Harness.Boot();
        // A scene to leave to, so the active-scene change fires.
        Engine.RegisterScene(20, "Elsewhere", () => { });
        var bikeObject = new GameObject("Bike");
        bikeObject.SetActive(false);
        var bike = bikeObject.AddComponent<BikeController>();
        Harness.Set(bike, "_body", new GameObject("Body").AddComponent<Rigidbody>());
        Harness.Add<StuntCounter>(new GameObject("Stunts"), "_bikeController", bike);
        Harness.Wait(0.02f);
        // Counts the StuntCounter handlers on the private static event via reflection.
        int Counters() => ((Delegate)typeof(SceneManager).GetField("activeSceneChanged", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            ?.GetInvocationList().Count(d => d.Target is StuntCounter) ?? 0;
        Assert.Equal(1, Counters());
        SceneManager.LoadScene(20);
        Harness.Wait(0.02f);
        // Leaving the scene removed the counter's handler.
        Assert.Equal(0, Counters());
    }

    [Fact]
    public void LevelButtonsShowTheBestTimeWithItsAchievementDeathsAndFlips()
    {
        string output = Harness.Play("show\ninspect Best desert-1", Prefs(
            "desert-1-checkpoint-times", "[{\"Row\":0,\"Column\":0,\"Seconds\":20.0},{\"Row\":2,\"Column\":0,\"Seconds\":45.05}]",
            "desert-1-deaths", "3", "desert-1-stunts", "{\"Frontflips\":4,\"Backflips\":1}"));

        string menu = Harness.After(output, "show");
        Assert.Contains("Best desert-1: 00:45.05\n", menu); // the finish row, not the first split; hundredths padded
        Assert.Contains("Deaths desert-1: 3\n", menu);
        Assert.Contains("Front Flips desert-1: 4\n", menu);
        Assert.Contains("Back Flips desert-1: 1\n", menu);
        Assert.Contains("Best desert-2: N/A\n", menu);
        Assert.Contains("animator hidden=False, achievement=0.5", Harness.After(output, "inspect Best desert-1")); // 45.05 s meets the 60 s tier, not the 30 s one

        // A button whose list of informations was never filled finds them among its children.
        Harness.Boot();
        var button = new GameObject("Level desert-2");
        var deaths = new GameObject("Deaths desert-2").AddComponent<DeathCountVisuals>();
        deaths.transform.SetParent(button.transform);
        Harness.Add<LevelInformationProvider>(button, "_levelId", "desert-2");
        Harness.Wait(0.02f);
        // The child visual takes its level id from the provider on its parent.
        Assert.Equal("desert-2", deaths.LevelId);
    }

    [Fact]
    public void LockedCollectionIsBoughtInItsPopupAndButtonsSelectTheLastUnlockedLevel()
    {
        string prefs = Prefs("currency-total", 250, "desert-1", "\"Completed\"", "desert-2", "\"Open\"");
        string output = Harness.Play("tap Collection forest\nshow\ninspect Default Popup\ntap Accept Button\nwait 1\ninspect Level Menu\n" +
                                     "tap Collection desert\nwait 1\ninspect Level Menu", prefs);

        Assert.Contains("Title: Unlock Forest", Harness.After(output, "show"));
        Assert.Contains("size 1080x1920", Harness.After(output, "inspect Default Popup")); // stretched over the menu canvas
        Assert.Contains("Analytics successfull_purchase_1_Unlock Forest", Harness.After(output, "tap Accept Button"));
        // Items 200 wide, 20 apart: desert-1 centred puts the menu at x 980.
        Assert.Contains("position (100.00,", Before(output, "inspect Level Menu", "tap Collection desert")); // forest-2, all forest open
        Assert.Contains("position (760.00,", Harness.After(output, "inspect Level Menu")); // desert-2
        var saved = Harness.Saved(prefs);
        // $250 less the $200 unlock.
        Assert.Equal(50, (int)saved["currency-total"]);
        Assert.Equal("\"Open\"", (string)saved["forest"]);
    }

    [Fact]
    public void LivesRefillForTimeAwayUpToTheMaximumAndTheTimeLeftIsReported()
    {
        // 2.5 delays away: 1 + 2 lives, the next one due in the half delay left.
        string prefs = Prefs("lives-total", 1, "date-for-next-life", Ticks(-25));
        string status = Harness.After(Harness.Play("show\nwait 0.1\nshow", prefs), "show");
        // The next life is about five minutes away.
        Assert.Matches(@"Status: lives ♥4 \(next in 04:[3-5]\d\) \|", status);
        long due = long.Parse((string)Harness.Saved(prefs)["date-for-next-life"]);
        Assert.InRange(due, DateTime.UtcNow.AddMinutes(4).Ticks, DateTime.UtcNow.AddMinutes(5).Ticks);

        // 6 delays away: capped at 5; 7 (after a lives pack) stays above the maximum.
        foreach (var (lives, shown) in new[] { (2, 5), (7, 7) })
        {
            prefs = Prefs("lives-total", lives, "date-for-next-life", Ticks(-60));
            status = Harness.After(Harness.Play("show\nwait 0.1\nshow", prefs), "show");
            Assert.Contains("Status: lives ♥" + shown + " | currency", status);
            // The capped or kept count is also what is saved.
            Assert.Equal(shown, (int)Harness.Saved(prefs)["lives-total"]);
        }
    }

    [Fact]
    public void SpendIsSavedTheWidgetShowsChangesInTurnAndTooLittleOpensTheCurrencyPrompt()
    {
        string prefs = Prefs("currency-total", 120);
        string output = Harness.Play("tap Buy Lives Pack\ntap Buy Lives Pack\nshow 1\nwait 0.6\nshow 2\ntap Buy Lives Pack\nwait 0.1\nshow 3", prefs);

        string first = Harness.After(output, "show 1");
        Assert.Contains("Currency: $70\n", first); // the second spend waits for the first pulse
        // The saved total changes at once; only the widget text waits.
        Assert.Contains("currency $20", first);
        Assert.Contains("Currency: $20\n", Harness.After(output, "show 2"));
        string refused = Harness.After(output, "show 3");
        Assert.Contains("Title: Currency Pack\n", refused);
        // Five to start plus two packs of 5; the third buy is refused at $20, under the $50 price.
        Assert.Contains("lives ♥15 | currency $20", refused);
        Assert.Equal(20, (int)Harness.Saved(prefs)["currency-total"]);
    }

    [Fact]
    public void BackInTheMenuThePromptsHintAndTogglesWorkAndADeclinedLivesOfferDropsThePendingLevel()
    {
        string output = Harness.Play("tap Play\nwait 2\npress Escape\nwait 0.1\nrelease Escape\ntap Pause Menu\nwait 2\n" +
                                     "tap Play\nwait 0.5\nshow 1\ntap Reject Button\ntap Buy Lives Pack\nwait 2\nshow 2\ntap Buy Lives Pack\nwait 0.5\nshow 3\n" +
                                     "tap Reject Button\ntap Level desert-3\nshow 4\ntap Settings\ntap Music Toggle", Prefs("lives-total", 1, "currency-total", 60));

        Assert.Contains("Title: Lives Pack\n", Harness.After(output, "show 1"));
        // The declined offer cleared the pending level: the bought lives start nothing.
        Assert.Contains("Scene: Main Menu, time scale 1", Harness.After(output, "show 2"));
        // The 1 life went on the first Play, then a pack of 5 for $50 out of $60.
        Assert.Contains("lives ♥5 | currency $10", Harness.After(output, "show 2"));
        Assert.Contains("Title: Currency Pack\n", Harness.After(output, "show 3"));
        // Tapping a locked level shows the hint instead of loading it.
        Assert.Contains("Locked Level Hint: This level is locked", Harness.After(output, "show 4"));
        Assert.Contains("Wwise SetState Music = Off", Harness.After(output, "tap Music Toggle"));
    }

    [Fact]
    public void StoreBuysLivesWithCurrencyUnpaidAppStoreAddsNothingSequencesAreLogged()
    {
        string prefs = Prefs("lives-total", 2, "currency-total", 70);
        string output = Harness.Play("tap Buy Lives Pack\ntap Buy Currency Pack\nwait 0.5\nshow\n" +
                                     "tap Buy Lives Pack\ntap Accept Button\ntap Play\nwait 2", prefs);

        string unpaid = Harness.After(output, "tap Buy Currency Pack");
        Assert.Contains("Store: purchase of currency_pack declined", unpaid); // the menu's store initialised at start
        Assert.Contains("Analytics failed_purchase_1_Currency Pack", unpaid);
        // 2 lives plus the pack of 5, $70 less $50; the unpaid store purchase changed nothing.
        Assert.Contains("Status: lives ♥7 | currency $20", Harness.After(output, "show"));
        Assert.Contains("Analytics successfull_currency_promt_Lives Pack", Harness.After(output, "tap Accept Button"));
        Assert.Contains("Analytics failed_purchase_1_Lives Pack", Harness.After(output, "wait 2")); // logged on leaving
        Assert.Equal(20, (int)Harness.Saved(prefs)["currency-total"]);
    }

    [Fact]
    public void SkinsWrapShowCostAreBoughtTexturedAndRevertWhenALevelLoads()
    {
        string prefs = Prefs("currency-total", 200);
        string output = Harness.Play("push Menu Bike Fork 0 -5\nwait 0.2\npush Menu Bike Fork 0 0\ninspect Menu Bike Fork\n" +
                                     "tap Previous Skin\nshow 1\ninspect Buy Skin\ntap Next Skin\nshow 2\ninspect Buy Skin\ninspect Menu Bike Fork\n" +
                                     "tap Previous Skin\ntap Previous Skin\ntap Buy Skin\nshow 3\ninspect Menu Bike Body\n" +
                                     "tap Next Skin\ntap Play\nwait 2\nshow 4\ninspect Bike Body", prefs);

        // DropBike puts the dropped parts back when a skin is chosen.
        Assert.DoesNotContain("position (0.80, 0.20, 0.00)", Before(output, "inspect Menu Bike Fork", "tap Previous Skin"));
        Assert.Contains("position (0.80, 0.20, 0.00)", Harness.After(output, "inspect Menu Bike Fork"));
        Assert.Contains("Skin Cost: $500\n", Harness.After(output, "show 1"));
        Assert.Contains("skin gold (locked)", Harness.After(output, "show 1")); // red wrapped back to the last
        Assert.Contains("Buy Skin (active)", Before(output, "inspect Buy Skin", "show 2"));
        Assert.Contains("skin red |", Harness.After(output, "show 2")); // and forward to the first
        Assert.Contains("Buy Skin (inactive)", Harness.After(output, "inspect Buy Skin"));
        string bought = Harness.After(output, "show 3");
        // $200 less the $150 paid for blue.
        Assert.Contains("currency $50 | skin blue |", bought);
        Assert.Contains("texture Blue", Harness.After(output, "inspect Menu Bike Body"));
        Assert.Contains("skin blue |", Harness.After(output, "show 4")); // gold was only previewed
        Assert.Contains("texture Blue", Harness.After(output, "inspect Bike Body")); // the level's bike wears it
        // 0 marks a skin as unlocked, as in the boots below.
        Assert.Equal(0, (int)Harness.Saved(prefs)["vehicleskinitemblue"]);
    }

    [Fact]
    public void EquippedHelmetIsSavedAndWornByTheRiderInTheLevel()
    {
        string prefs = Prefs();
        string output = Harness.Play("tap Helmet racer\ninspect Helmet Preview\ntap Equip Helmet", prefs);
        Assert.Contains("children Racer Helmet\n", Harness.After(output, "inspect Helmet Preview"));
        Assert.Equal("racer", (string)Harness.Saved(prefs)["helmet-id"]); // written when the session quits

        output = Harness.Play("show\ntap Play\nwait 2\ninspect Head", prefs);
        Assert.Contains("| helmet racer", Harness.After(output, "show"));
        Assert.Contains("children Racer Helmet\n", Harness.After(output, "inspect Head"));
        Assert.Contains("Analytics exit_level_desert-1", Harness.After(output, "quit")); // the level's objects are destroyed
    }

    [Fact]
    public void MusicAndSoundTogglesAreSavedAndAppliedAlsoAtTheNextStart()
    {
        string prefs = Prefs();
        string output = Harness.Play("tap Settings\ntap Music Toggle\ntap Sound Toggle\ntap Close Settings\ninspect Settings Screen", prefs);

        Assert.Contains("Wwise SetState Music = Off", Harness.After(output, "tap Music Toggle"));
        Assert.Contains("Wwise SetState Audio = Off", Harness.After(output, "tap Sound Toggle"));
        Assert.Contains("Settings Screen (inactive)", Harness.After(output, "inspect Settings Screen"));
        var saved = Harness.Saved(prefs);
        Assert.Equal(0, (int)saved["musicstate"]);
        Assert.Equal(0, (int)saved["audiostate"]);

        output = Harness.Play("", prefs);
        // At the next start the saved states are applied before the music is posted.
        Assert.Contains("Wwise SetState Audio = Off\nWwise SetState Music = Off\nWwise PostEvent Play_Music", output);
    }

    [Fact]
    public void TutorialFreezesTimeUntilTheInputAndForcedLeanBackEndsAtItsEndZone()
    {
        string output = Harness.Play("tap Play\nwait 2\npress Throttle\nwait 0.2\nrelease Throttle\n" +
                                     "trigger Tutorial Brake Zone | Body\nwait 2.5\nshow 1\npress Brake\nwait 0.1\nshow 2\nrelease Brake\nwait 0.5\n" +
                                     "trigger Tutorial Brake Zone | Body\npress Brake\nwait 1\nshow 3\nwait 1.1\nshow 4\nrelease Brake\nwait 0.5\n" +
                                     "trigger Tutorial Force Zone | Body\nwait 0.2\nshow 5\npress Lean Back\nwait 0.2\nshow 6\nrelease Lean Back\nwait 0.5\nshow 7\n" +
                                     "press Lean Back\nwait 0.2\ntrigger Tutorial Force End | Body\nrelease Lean Back\nwait 0.5\nshow 8\n" +
                                     "trigger Tutorial Force Zone | Body\nwait 0.2\ntrigger Tutorial Force End | Body\nwait 0.2\nshow 9");

        // 1: 2 s passed, no brake; 3: braking, but under 2 s; 5, 7: not leaning back.
        for (int i = 1; i <= 8; i++)
            Assert.Contains("time scale " + (i % 2 == 0 ? 1 : 0) + "\n", Harness.After(output, "show " + i));
        Assert.Contains("Lean Back Panel: Tilt back", Harness.After(output, "show 7"));
        Assert.DoesNotContain("Lean Back Panel", Harness.After(output, "show 8"));
        // Ended while it holds the game frozen: time runs again.
        Assert.Contains("time scale 1\n", Harness.After(output, "show 9"));
        Assert.DoesNotContain("Lean Back Panel", Harness.After(output, "show 9"));
    }

    [Fact]
    public void SkinSelectionStartsFromTheSavedIdBuysNoUnpayableOrUnlockedSkinRevertsOnLoad()
    {
        Harness.Boot(P("vehicleskinitemblue", 0));
        var skins = VehicleSelectManager.Instance;
        Assert.Equal("blue", skins.SelectedItem.UniqueId); // no saved id: the last unlocked skin

        Harness.Boot(P("selectedskin", "gold", "vehicleskinitemblue", 0, "currency-total", 400));
        skins = VehicleSelectManager.Instance;
        int notEnough = 0, purchased = 0;
        CurrencyManager.Instance.NotEnoughCurrencyEvent.AddListener(() => notEnough++);
        skins.OnSkinPurchased += skin => purchased++;
        Assert.Equal("gold", skins.SelectedItem.UniqueId);

        skins.UnlockSelectedSkin(); // 500 > 400
        Assert.Equal((1, 0, 400), (notEnough, purchased, CurrencyManager.Instance.Currency));
        Assert.True(skins.SelectedItem.Locked);
        // Index 3 is past the last of the three skins.
        skins.SelectSkin(3); // past the end: ignored
        Assert.Equal("gold", skins.SelectedItem.UniqueId);
        LevelManager.Instance.LoadLevel("desert-1", true);
        Assert.Equal("red", skins.SelectedItem.UniqueId); // the first unlocked one, not the saved locked one

        skins.SelectSkin(1);
        skins.UnlockSelectedSkin(); // blue is already unlocked: nothing spent
        // Blue was already unlocked, so nothing was bought and the balance is unchanged.
        Assert.Equal((0, 400), (purchased, CurrencyManager.Instance.Currency));

        Harness.Boot(P("selectedskin", "retired"));
        Assert.Equal("red", VehicleSelectManager.Instance.SelectedItem.UniqueId); // a saved skin no longer sold: the first unlocked

        // The carousel and its visuals, hidden and shown again, still follow the selection.
        var carousel = new GameObject("Skin Select");
        var controls = carousel.AddComponent<VehicleSelectControls>();
        int lockedShown = 0;
        // A private UnityEvent, reached via reflection.
        Harness.Get<UnityEngine.Events.UnityEvent>(controls, "_onSelectedLockedItem").AddListener(() => lockedShown++);
        var info = new GameObject("Skin Info");
        var animator = info.AddComponent<Animator>();
        Harness.Add<VehicleSelectVisuals>(info, "_animator", animator);
        Harness.Wait(0.02f);
        carousel.SetActive(false);
        info.SetActive(false);
        // Hidden and shown again, both must subscribe anew on enable to follow the selection
        // below.
        carousel.SetActive(true);
        info.SetActive(true);
        controls.ShowNext();
        Assert.Equal("blue", VehicleSelectManager.Instance.SelectedItem.UniqueId);
        // In this boot only red is unlocked, so moving on to blue raises the locked event and sets
        // the animator's Locked flag.
        Assert.Equal(1, lockedShown);
        Assert.True(animator.GetBool("Locked"));
    }

    [Fact]
    public void MultiplierTruncatesSpendingAllIsAllowedShortfallEventOnlyWhenAsked()
    {
        Harness.Boot();
        var currency = CurrencyManager.Instance;
        Assert.Equal(100, currency.Currency); // the initial amount when nothing is saved
        var label = new GameObject("Multiplier");
        label.AddComponent<Text>();
        Harness.Add<CurrencyWidget>(new GameObject("Widget"), "_currencyMultiplierText", label.AddComponent<TextField>());
        int events = 0;
        currency.NotEnoughCurrencyEvent.AddListener(() => events++);

        currency.SetMultiplier(1.7f);
        Assert.Equal("x1.7", label.GetComponent<Text>().text);
        Assert.True(label.activeSelf);
        currency.AddCurrency(15, true); // 25.5 -> 25
        Assert.Equal(125, currency.Currency);
        currency.AddCurrency(-15, true); // -25.5 -> -25, toward zero
        currency.AddCurrency(15); // no multiplier asked
        // 125 - 25 + 15 = 115.
        Assert.Equal(115, currency.Currency);
        currency.SetMultiplier(1f);
        Assert.False(label.activeSelf);

        // 116 is over the 115 held; false keeps the shortfall event from firing.
        Assert.False(currency.SpendCurrency(116, false));
        Assert.Equal(0, events);
        Assert.False(currency.SpendCurrency(116));
        Assert.Equal(1, events);
        // Spending exactly the whole balance is allowed.
        Assert.True(currency.SpendCurrency(115));
        Assert.Equal(0, currency.Currency);
        Assert.Equal(0, CurrencyManager.GetCurrentCurrency()); // saved

        // An effect with its text and scale helper left unassigned finds them on its object.
        var coins = new GameObject("Coins");
        coins.AddComponent<TextMeshProScaleHelper>();
        coins.AddComponent<TextMeshScaleUpdateEffect>().UpdateText("$70");
        // The effect changes the text over time; after 1.1 s it shows the final value.
        Harness.Wait(1.1f);
        Assert.Equal("$70", coins.GetComponent<TMPro.TMP_Text>().text);
    }
}
