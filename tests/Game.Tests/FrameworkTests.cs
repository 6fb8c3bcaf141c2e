// Framework jobs 25-30: tweens, popups, singletons, layout, data, screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using VelraVel.Common.Runtime.Ads.InHouse;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.ExtensionMethods;
using VelraVel.Common.Runtime.Gui;
using VelraVel.Common.Runtime.Gui.Layouts;
using VelraVel.Common.Runtime.Utils;
using Xunit;
using Kind = VelraVel.Common.Runtime.Attributes.SingletonAttribute.Type;

/// <summary>
/// Checks the game's framework through Harness in two ways. Some tests pass a command script (tap,
/// wait, inspect, show) to Harness.Play and search the text it returns with regular expressions.
/// Others boot the engine, build GameObjects directly, set private fields through Harness.Set or
/// Harness.Add, and advance time with Harness.Wait. The Td types at the top pick singleton
/// strategies through attributes for the singleton test. Popup pools and singleton statics outlive
/// a single test, so the tests that rely on fresh ones clear them by reflection first.
/// </summary>
[Singleton(new[] { Kind.ExistsInScene }, destroyOnLoad: true)]
public class TdSceneSingleton : SingletonMonoBehaviour<TdSceneSingleton> { }

/// <summary>
/// The singleton test expects a duplicate of this type to lose only its component when its
/// GameObject carries another component, and CleanUps to count CleanUp calls.
/// </summary>
[Singleton(new[] { Kind.ExistsInScene, Kind.CreateOnNewGameObject }, destroyComponentOnly: true)]
public class TdNewSingleton : SingletonMonoBehaviour<TdNewSingleton> { public int CleanUps; protected override void CleanUp() => CleanUps++; }

/// <summary>
/// Has no attribute; the singleton test expects Instance to be created on a new GameObject named
/// after the type, in DontDestroyOnLoad.
/// </summary>
public class TdPlainSingleton : SingletonMonoBehaviour<TdPlainSingleton> { }

/// <summary>
/// Initialised counts Initialise calls, so the test can see whether an instance assigned through
/// Instance is initialised once.
/// </summary>
[Singleton(new[] { Kind.CreateOnNewGameObject }, allowSetInstance: true)]
public class TdSetSingleton : SingletonMonoBehaviour<TdSetSingleton> { public int Initialised; protected override void Initialise() => Initialised++; }

/// <summary>
/// No asset exists at this path, so Instance is expected to throw ArgumentNullException whose
/// message contains Settings/TdMissingSettings.
/// </summary>
[ResourceSingleton("Assets/Resources/Settings")]
public class TdMissingSettings : ResourceSingleton<TdMissingSettings> { }

[Serializable]
public class TdRecord { public int Lives; public string Skin; public List<int> Times; }

public class FrameworkTests
{
    private const string Ddol = "DontDestroyOnLoad", Popup = "Default Popup";

    /// <summary>
    /// Parses the first capture group with the invariant culture, so "0.50" parses whatever the
    /// machine locale. If the pattern does not match, the group is empty and float.Parse throws.
    /// </summary>
    private static float Num(string text, string pattern) =>
        float.Parse(Regex.Match(text, pattern).Groups[1].Value, CultureInfo.InvariantCulture);

    /// <summary>
    /// Creates a 100-high UI rect of the given width at anchored x. SetParent with false keeps
    /// local values, and a null parent leaves it at the root.
    /// </summary>
    private static RectTransform Rect(Transform parent, float width, float x = 0f)
    {
        var go = new GameObject("UI");
        go.transform.SetParent(parent, false);
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, 100f);
        rect.anchoredPosition = new Vector2(x, 0f);
        return rect;
    }

    /// <summary>
    /// Linear easing makes progress proportional to elapsed time. The expected values below are
    /// then plain fractions: with duration 1, half a second covers half the change.
    /// </summary>
    private static TweenSettings Settings(float duration)
    {
        var settings = new TweenSettings();
        Harness.Set(settings, "_duration", duration);
        Harness.Set(settings, "_playOnEnable", true);
        Harness.Set(settings, "_ease", DG.Tweening.Ease.Linear);
        return settings;
    }

    [Fact]
    public void MenuTweensRunAndSpinnerSpinsAtTimeScaleZero()
    {
        string output = Harness.Play("wait 0.5\ninspect Title\ninspect Logo\ntap Open Store\nwait 0.5\ninspect Store\ntap Close Store\nwait 0.5\ninspect Close Store\n" +
                                     "tap Play\nwait 1\npress Escape\nwait 0.1\nrelease Escape\ntap Pause Menu\nwait 0.8\ninspect Spinner\nshow");
        string After(string c) => Harness.After(output, c);

        // Requires the third channel of Title's printed RGBA colour to lie between 0 and 0.6.
        Assert.InRange(Num(After("inspect Title"), @"colour RGBA\([\d.]+, [\d.]+, ([\d.]+)"), 0f, 0.6f);
        Assert.InRange(Num(After("inspect Logo"), @"rotation \([\d.]+, [\d.]+, ([\d.]+)"), 30f, 90f);
        Assert.Contains("position (540.00, 1360.00", After("inspect Store"));
        Assert.Contains("position (540.00, 960.00", After("inspect Close Store"));
        // The spinner's fill must be part way round even though the pause sets the time scale to
        // 0, as the last assertion checks.
        Assert.InRange(Num(After("inspect Spinner"), @"fill ([\d.]+)"), 0.05f, 0.95f);
        Assert.Contains("time scale 0", After("show"));
    }

    [Fact]
    public void TweenIgnoresReplayPausesReversesAndRestartsOnEnable()
    {
        Harness.Boot();
        var logo = new GameObject("Logo");
        // Scales from 1 to 2 over one second, starting on enable.
        var scale = Harness.Add<ScaleTween>(logo, "_target", logo.transform, "_scale", 2f * Vector3.one, "_tweenSettings", Settings(1f));
        float After(float seconds) { Harness.Wait(seconds); return logo.transform.localScale.x; }
        Harness.Wait(0.5f);
        // The tween is already half done (scale 1.5). A replay that restarted would give 1.25
        // after another 0.25 s; continuing gives 1.75.
        scale.PlayTweenForward();
        Assert.Equal(1.75f, After(0.25f), 2);
        scale.TogglePause();
        // Paused, so half a second leaves the scale at 1.75.
        Assert.Equal(1.75f, After(0.5f), 2);
        scale.TogglePause();
        Harness.Wait(0.5f);
        scale.PlayTweenBackwards();
        // By now the forward tween has finished at 2; playing backwards for 0.5 s gives 2 − 0.5 =
        // 1.5.
        Assert.Equal(1.5f, After(0.5f), 2);
        logo.SetActive(false);
        logo.SetActive(true);
        // Re-enabling restarts forward from the start value: 1 + 0.4 = 1.4.
        Assert.Equal(1.4f, After(0.4f), 2);

        var image = new GameObject("Background").AddComponent<RawImage>();
        Harness.Add<TextureOffsetTween>(image.gameObject, "_target", image, "_textureOffset", new Vector2(1f, 0f), "_tweenSettings", Settings(10f));
        Harness.Wait(1f);
        // The offset moves 1 unit over 10 s, so 0.1 after 1 s.
        Assert.Equal(0.1f, image.materialForRendering.mainTextureOffset.x, 2);
    }

    [Fact]
    public void PromptPopupsArePooledOnTheMenuCanvasAndAcceptBuys()
    {
        string output = Harness.Play("tap Play\ntap Play\ninspect Menu Canvas\ntap Background Reject Button\ntap Play\ninspect Menu Canvas\ntap Accept Button\nshow",
            Harness.Prefs(new Dictionary<string, object> { { "lives-total", 0 } }));

        Assert.Contains("  Title: Lives Pack\n  Message: 5 lives\n", output);
        // Both Menu Canvas listings show the same two popups, so the second prompt reuses a pooled
        // popup instead of adding one.
        Assert.Equal(2, Regex.Matches(output, "Rate, Default Popup, Default Popup\n").Count);
        Assert.Contains("Status: lives ♥4 | currency $50", Harness.After(output, "show"));
    }

    [Fact]
    public void PopupPlacementReuseCallbacksAndShowHide()
    {
        Harness.Boot();
        // Reaches the private static pool so earlier tests' popups are not reused here; it is
        // cleared again at the end.
        var pool = (System.Collections.IDictionary)typeof(PopupManager).GetField("_popupInstances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        pool.Clear();
        int accepted = 0, rejected = 0;
        PopupVisuals popup = PopupManager.GetPopupInstance(null, Popup, "Lives", "Buy?", () => accepted++);
        Assert.Equal("Popup Canvas", popup.transform.parent.name);
        popup.Show();
        popup.AcceptButton.onClick.Invoke();
        var group = popup.GetComponent<CanvasGroup>();
        // Accepting hides the popup completely: not showing, not interactable, not blocking
        // raycasts, alpha 0.
        Assert.False(popup.IsShowing || group.interactable || group.blocksRaycasts || group.alpha > 0f);

        // The same path returns the same instance. The null message keeps "Buy?", and the null
        // accept callback leaves accepted at 1, while background and reject both run the reject
        // callback, giving rejected 2.
        Assert.Same(popup, PopupManager.GetPopupInstance(null, Popup, "Coins", null, null, () => rejected++));
        Assert.Equal("Coins Buy?", popup.TitleText.text + " " + popup.MessageText.text);
        popup.AcceptButton.onClick.Invoke();
        popup.BackgroundButton.onClick.Invoke();
        popup.RejectButton.onClick.Invoke();
        Assert.Equal((1, 2), (accepted, rejected));

        string Parent(Component sender) => PopupManager.GetPopupInstance(sender, Popup).transform.parent.name;
        // A world-space canvas is passed over and the higher sortingOrder wins, so a request
        // without a sender lands under High.
        new GameObject("World").AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        new GameObject("High").AddComponent<Canvas>().sortingOrder = 5;
        Assert.Equal("High", Parent(null));
        // A sender on a nested canvas puts the popup under the outermost canvas, Outer.
        var inner = new GameObject("Inner").AddComponent<Canvas>();
        inner.transform.SetParent(new GameObject("Outer", typeof(Canvas)).transform, false);
        Assert.Equal("Outer", Parent(inner));

        var go = new GameObject("Animated");
        var animator = go.AddComponent<Animator>();
        var animated = Harness.Add<PopupVisuals>(go, "_animator", animator, "_showAnimatorBool", "Shown");
        animated.Show();
        Assert.True(animator.GetBool("Shown"));
        animated.Hide();
        Assert.False(animator.GetBool("Shown"));

        PopupVisuals timed = PopupManager.GetPopupInstance(null, Popup);
        Time.timeScale = 0f;
        // With the time scale at 0, the popup is still showing after 0.9 s and hidden after 1.1 s,
        // so its one-second show time counts unscaled time. The scale is restored afterwards for
        // later tests.
        timed.Show(1f);
        Harness.Wait(0.9f);
        Assert.True(timed.IsShowing);
        Harness.Wait(0.2f);
        Assert.False(timed.IsShowing);
        Time.timeScale = 1f;

        // A path with no prefab gives no popup, now and on the next request.
        Assert.Null(PopupManager.GetPopupInstance(null, "No Popup", "Lives"));
        // The failed lookup leaves nothing behind that a second request could return.
        Assert.Null(PopupManager.GetPopupInstance(null, "No Popup", "Lives"));
        pool.Clear();
    }

    [Fact]
    public void SingletonStrategiesDuplicatesDisposalAndResourcePaths()
    {
        Harness.Boot();
        // Each closed generic base holds its own statics. Booleans are reset to false and
        // references to null so instances from other tests are not reused.
        foreach (Type type in new[] { typeof(TdSceneSingleton), typeof(TdNewSingleton), typeof(TdPlainSingleton) })
            foreach (FieldInfo field in type.BaseType.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                field.SetValue(null, field.FieldType == typeof(bool) ? false : null);
        var inScene = new GameObject("Scene").AddComponent<TdSceneSingleton>();
        Assert.Same(inScene, TdSceneSingleton.Instance);
        Application.platform = RuntimePlatform.LinuxPlayer; // no ad request
        InHouseAdsManager ads = InHouseAdsManager.Instance;
        Application.platform = RuntimePlatform.Android;
        Assert.True(Harness.Get<bool>(ads, "_autoLoad") && ads.gameObject.scene.name == Ddol);
        TdNewSingleton live = TdNewSingleton.Instance;
        string Where(Component c) => c.name + " " + c.gameObject.scene.name;
        // The created GameObject is named from the type name split into words.
        Assert.Equal("Td New Singleton " + Ddol, Where(live));
        Assert.Equal("Td Plain Singleton " + Ddol, Where(TdPlainSingleton.Instance));

        GameObject shared = new GameObject("A", typeof(BoxCollider)), sceneShared = new GameObject("B", typeof(BoxCollider)), bare = new GameObject("C");
        var duplicate = shared.AddComponent<TdNewSingleton>();
        sceneShared.AddComponent<TdSceneSingleton>();
        bare.AddComponent<TdNewSingleton>();
        // Lets the deferred Destroy calls run. A, which also has a BoxCollider, loses only its
        // duplicate component. B and C are destroyed whole.
        Harness.Wait(0.02f);
        Assert.True(duplicate == null && shared != null && sceneShared == null && bare == null);
        UnityEngine.Object.Destroy(live.gameObject);
        UnityEngine.Object.Destroy(inScene.gameObject);
        Harness.Wait(0.02f);
        // Destroying the live instance runs CleanUp exactly once, and Instance is then null.
        Assert.Equal(1, live.CleanUps);
        Assert.Null(TdNewSingleton.Instance);
        // A new in-scene instance becomes Instance after the old one is gone.
        var rebuilt = new GameObject("Scene").AddComponent<TdSceneSingleton>();
        Assert.Same(rebuilt, TdSceneSingleton.Instance);

        // An instance set in place of an initialised one is initialised on first access.
        Assert.Equal(1, TdSetSingleton.Instance.Initialised);
        var replacement = new GameObject("Replacement");
        replacement.SetActive(false);
        TdSetSingleton.Instance = replacement.AddComponent<TdSetSingleton>();
        Assert.Equal(1, TdSetSingleton.Instance.Initialised);

        Assert.Equal("https://studio.example/about", Harness.Get<string>(OtherSettings.Instance, "_defaultAboutUsUrl"));
        Assert.Contains("Settings/TdMissingSettings", Assert.Throws<ArgumentNullException>(() => TdMissingSettings.Instance).Message);
    }

    [Fact]
    public void LevelMenuCentresStoreSnapsAndNameTagFollowsTheBike()
    {
        // desert-1 is completed and desert-2 open. Tapping the collection should centre desert-2,
        // and dragging the store 200 left should snap its content.
        string output = Harness.Play("tap Collection desert\ninspect Level desert-2\ndrag Store View -200\nwait 0.3\ninspect Store Content\n" +
                                     "tap Play\nwait 1\npush Bike Body 5 0\nwait 0.5\ninspect Bike Body\ninspect Name Tag",
            Harness.Prefs(new Dictionary<string, object> { { "desert-1", "\"Completed\"" }, { "desert-2", "\"Open\"" } }));
        string After(string c) => Harness.After(output, "inspect " + c);

        // Centred at x 540.
        Assert.Contains("position (540.00,", After("Level desert-2"));
        Assert.Contains("position (380.00,", After("Store Content"));
        Assert.DoesNotContain("Name Tag", After("Bike Body"));
        // The Name Tag is not printed under Bike Body, yet its x stays within 0.2 of the bike's
        // after the push.
        Assert.InRange(Num(After("Name Tag"), @"position \(([\d.]+)") - Num(After("Bike Body"), @"position \(([\d.]+)"), 0f, 0.2f);
    }

    [Fact]
    public void LayoutsAnchorSizeCentreAndSnap()
    {
        Harness.Boot();
        RectTransform header = Rect(null, 1000f), title = Rect(header, 0f), left = Rect(header, 200f, 100f), right = Rect(header, 200f, -100f);
        left.anchorMin = left.anchorMax = new Vector2(0f, 0.5f);
        right.anchorMin = right.anchorMax = new Vector2(1f, 0.5f);
        Harness.Add<AnchorToSiblings>(title.gameObject, "_leftSibling", left, "_rightSibling", right);
        // Left spans 0 to 200 (x 100, width 200 at the left edge) and right spans 800 to 1000 of
        // the 1000-wide header, giving anchors 0.2 and 0.8.
        Assert.Equal((0.2f, 0.8f), (title.anchorMin.x, title.anchorMax.x));
        left.sizeDelta = new Vector2(300f, 100f);
        title.sizeDelta = Vector2.one;
        // Left widened to 300 around x 100 reaches 250, so after the title's own rect changes its
        // left anchor becomes 250 / 1000 = 0.25.
        Assert.Equal(0.25f, title.anchorMin.x, 4);

        RectTransform strip = Rect(null, 300f), content = Rect(strip, 0f);
        content.anchorMin = Vector2.zero;
        content.anchorMax = Vector2.one;
        for (int i = 0; i < 4; i++)
            Rect(content, 100f);
        Harness.Add<AdjustScrollView>(content.gameObject, "_padding", 10f, "_spacing", 5f, "_parent", strip, "_contentContainer", content);
        // 10 padding + 4 × 100 + 3 × 5 spacing + 10 padding = 435.
        Assert.Equal(435f, content.rect.width);

        RectTransform viewport = Rect(null, 600f), menuRect = Rect(viewport, 600f);
        var items = new List<ScrollingMenuItem>();
        for (int i = 0; i < 4; i++)
            items.Add(Rect(menuRect, 200f).gameObject.AddComponent<ScrollingMenuItem>());
        var menu = Harness.Add<ScrollingMenuLayout>(menuRect.gameObject, "_spacing", 20f);
        // 4 × 200 + 3 × 20 spacing = 860.
        Assert.Equal(860f, menuRect.rect.width);
        // World x distance of an item from the viewport's position.
        float Off(int i) => items[i].transform.position.x - viewport.position.x;

        menu.SelectItem(items[1]);
        menu.UpdateAnchorPosition(menu.AnchoredPosition.x - 150f);
        menu.UpdateAfterDrag();
        // Items are 220 apart; a 150 drag from item 1 is past half that, so the menu snaps to
        // centre item 2.
        Assert.Equal(0f, Off(2), 3);
        Harness.Set(items[2], "_isSelectable", false);
        items[3].gameObject.SetActive(false);
        menu.UpdateAnchorPosition(menu.AnchoredPosition.x - 200f);
        menu.UpdateAfterDrag();
        // With item 2 unselectable and item 3 inactive, a further drag of 200 settles back on item
        // 1.
        Assert.Equal(0f, Off(1), 3);
    }

    [Fact]
    public void SerializerRoundTripIndexOfAndSceneFieldIndex()
    {
        TdRecord back = DataSerializer.Deserialize<TdRecord>(DataSerializer.Serialize(new TdRecord { Lives = 3, Skin = "blue", Times = new List<int> { 7, 9 } }));
        Assert.Equal("3 blue 7,9", back.Lives + " " + back.Skin + " " + string.Join(",", back.Times));

        string[] ids = { "a", "b", "a" };
        // Returns the first match for the duplicate "a" and −1 when nothing matches.
        Assert.Equal((0, -1), (ids.IndexOf("a"), ids.IndexOf("z")));
        Assert.True(ids.IndexOf("b", out int found) && found == 1);
        Assert.False(ids.IndexOf("z", out int missing) || missing != -1);
        // Null entries are passed over without throwing.
        Assert.Equal((1, -1), (new[] { null, "a" }.IndexOf("a"), new[] { null, "a" }.IndexOf("z")));
        string[][] grid = { new[] { "a" }, new[] { "b", "c", "d" } };
        // Jagged arrays give [row, column], here row 1, column 2, or [−1, −1] when absent.
        Assert.Equal(new[] { 1, 2 }, grid.IndexOf("d"));
        Assert.Equal(new[] { -1, -1 }, grid.IndexOf("z"));

        Harness.Boot();
        Assert.Equal(1, WorldSettings.Instance.LoadingScene.SceneIndex);
        // Scene fields in the world settings resolve to build indexes.
        Assert.Equal(3, WorldSettings.Instance.LevelCollections[0].Levels[1].BuildIndex);
    }

    [Fact]
    public void PauseAndGameOverScreensShowHideAndFillWhenShown()
    {
        // Splitting on the show command gives the text before the first show, then each show's
        // output, so shows[1] is the paused state and shows[2] the finished race.
        string[] shows = Harness.Play("tap Play\nwait 1\npress Escape\nwait 0.1\nrelease Escape\nshow\n" +
                                      "press Escape\nwait 0.1\nrelease Escape\ntrigger Checkpoint 1 | Body\ntrigger Checkpoint 2a | Body\ntrigger Finish | Body\nwait 1\nshow")
            .Split("> show\n");

        Assert.Contains("screen Pause Screen", shows[1]);
        Assert.DoesNotContain("screen In Game Screen", shows[1]);
        Assert.Contains("screen Game Over Screen", shows[2]);
        Assert.Matches(@"Current Time: Time \d\d:\d\d\.\d\d", shows[2]);
    }
}
