using Xunit;

public class StartTests
{
    [Fact]
    public void MainMenuOpensWithTheSavedLivesCurrencySkinAndHelmetAndStartsTheSound()
    {
        string output = Harness.Play("show", Harness.Prefs(new System.Collections.Generic.Dictionary<string, object>
        {
            { "lives-total", 3 }, { "currency-total", 250 }, { "selectedskin", "blue" }, { "vehicleskinitemblue", 0 },
            { "helmet-id", "racer" }, { "lastPlayedLevelId", "desert-2" },
        }));

        Assert.Contains("Status: lives ♥3 | currency $250 | skin blue | helmet racer", output);
        Assert.Contains("Wwise LoadBank Main", output);
        Assert.Contains("Wwise PostEvent Play_Music on Audio Manager", output);
        Assert.Contains("Wwise PostEvent Play_Ambience on Audio Manager", output);
    }
}
