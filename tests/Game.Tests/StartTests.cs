/*
 * Runs a scripted session through Harness with seeded preferences, then checks the menu status
 * line, Wwise bank and music events, and the scene reached after pressing Play.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void MainMenuOpensWithTheSavedLivesCurrencySkinAndHelmetStartsTheSoundAndKeepsTheLastLevelCurrent()
    {
        // The preferences name "desert-2" as the last played level and give that level its own
        // entry.
        string output = Harness.Play("show\ntap Play\nwait 2", Harness.Prefs(new System.Collections.Generic.Dictionary<string, object>
        {
            { "lives-total", 3 }, { "currency-total", 250 }, { "selectedskin", "blue" }, { "vehicleskinitemblue", 0 },
            { "helmet-id", "racer" }, { "lastPlayedLevelId", "desert-2" }, { "desert-2", "\"Open\"" },
        }));

        Assert.Contains("Status: lives ♥3 | currency $250 | skin blue | helmet racer", Harness.After(output, "show"));
        Assert.Contains("Wwise LoadBank Main", output);
        Assert.Contains("Wwise PostEvent Play_Music on Audio Manager", output);
        Assert.Contains("Wwise PostEvent Play_Ambience on Audio Manager", output);
        // Desert 2 is expected because lastPlayedLevelId points to "desert-2".
        Assert.Contains("Scene: Desert 2", Harness.After(output, "wait 2"));
    }
}
