// Jobs 20-24 (ads, in-house ads, remote levels, analytics, links) and the service rules they rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Firebase.RemoteConfig;
using AdsStandIn = GoogleMobileAds.Api.AdsStandIn;
using AdPosition = GoogleMobileAds.Api.AdPosition;
using BannerView = GoogleMobileAds.Api.BannerView;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using VelraVel.Ads.Admob.Runtime;
using VelraVel.Common.Runtime.Ads.InHouse;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Writes the JSON to a uniquely named temp file and returns the path, which is passed as the
    /// remote config; the files are left in place.
    /// </summary>
    private static string Config(string json)
    {
        string path = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>
    /// Counts literal, non-overlapping occurrences; Escape makes characters such as '|' or '.'
    /// match only themselves.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    /// <summary>
    /// Saved prefs that open the forest collection, so that forest-2 can be tapped from the menu.
    /// </summary>
    private static Dictionary<string, object> ForestOpen => new Dictionary<string, object> { { "forest", "\"Open\"" } };

    [Fact]
    public void AdsKeepTheRemoteCooldownToggleTheBannerAndReportTheRewardedRequester()
    {
        // Harness.Play runs one input command per line and returns the logged output; the options
        // set a remote interstitial_delay of 3.
        string output = Harness.Play(string.Join("\n", "wait 0.1", "tap Play", "wait 2", "press Throttle", "release Throttle",
            "trigger Rock | Body", "press Restart", "release Restart", "wait 0.5", "press Throttle", "release Throttle", "tap Skip",
            "tap Watch Ad", "wait 0.1", "tap Skip Back", "press Escape", "wait 0.1", "release Escape", "tap Pause Menu", "wait 2", "tap Play"),
            options: "--remote-config " + Config("{\"interstitial_delay\": 3}"));

        // Shown on the first Play, held back 2 s after its close, shown again past the remote 3 s
        // (the default delay is 30 s); each close requests the next one.
        Assert.Equal(2, Count(output, "Ads: interstitial shown"));
        // Harness.After narrows each check to the log after a command. The Pause Menu tap comes
        // within the cooldown, so nothing shows there.
        Assert.DoesNotContain("interstitial shown", Harness.After(output, "tap Pause Menu"));
        // The last Play tap is past the 3 s delay, so the ad shows, and its close is followed
        // directly by the next load request.
        Assert.Contains("Ads: interstitial closed\nAds: interstitial load requested", Harness.After(output, "tap Play"));
        // The banner appears after the crash into the rock and is hidden once the throttle is
        // released again.
        Assert.Contains("Ads: banner shown", Harness.After(output, "trigger Rock | Body"));
        Assert.Contains("Ads: banner hidden", Harness.After(output, "release Throttle"));
        string watch = Harness.After(output, "tap Watch Ad");
        // The completed reward names the screen that asked for it, and the next rewarded video is
        // requested straight after.
        Assert.Contains("Rewarded ad completed for Skip Level Screen", watch);
        Assert.Contains("Ads: rewarded video load requested", watch);
    }

    [Fact]
    public void InHouseBannerShowsTheServedTextureAndOpensItsTarget()
    {
        string output = Harness.Play(string.Join("\n", "tap Play", "wait 2", "press Throttle", "release Throttle",
            "trigger Rock | Body", "wait 0.5", "inspect In House Banner", "tap In House Banner", "press Restart", "release Restart", "wait 0.5",
            "press Throttle", "wait 0.1", "inspect Banner/In House Banner"),
            options: "--serve Assets/Server --remote-config " + Config("{\"enable_in_house_ads\": true}"));

        // With in-house ads enabled and the local server running, the regular banner never shows,
        // and the in-house banner is active instead.
        Assert.DoesNotContain("Ads: banner shown", output);
        Assert.Contains("In House Banner (active)", output);
        Assert.Contains("texture 320x50.png", Harness.After(output, "inspect In House Banner"));
        // Tapping the banner opens the target URL that the served promotion gives.
        Assert.Contains("OpenURL https://studio.example/other-game", Harness.After(output, "tap In House Banner"));
        Assert.Contains("In House Banner (inactive)", Harness.After(output, "inspect Banner/In House Banner")); // hidden by the first input
    }

    [Fact]
    public void RemoteLevelLoadsItsBundleSceneAndAFailedDownloadReturnsToTheMenu()
    {
        // Runs the same script with the bundle served and with no server, to compare a loaded
        // remote scene with a failed download.
        string served = Harness.Play("tap Level forest-2\nwait 2", Harness.Prefs(ForestOpen), "--serve Assets/Server");
        string offline = Harness.Play("tap Level forest-2\nwait 2", Harness.Prefs(ForestOpen));

        Assert.Contains("Scene: Forest 2", served);
        Assert.Contains("Analytics play_level_forest-2", served);
        Assert.Contains("Download failed", offline);
        Assert.DoesNotContain("Scene: Forest 2", offline);
        // Trimmed, the offline log after the wait ends with the main menu scene, so the menu is
        // the last scene loaded.
        Assert.EndsWith("Scene: Main Menu", Harness.After(offline, "wait 2").Trim());
    }

    [Fact]
    public void AnalyticsLogsLevelAndStoreEvents()
    {
        // Buys both packs, plays desert-1 through its checkpoints to the finish, replays it, then
        // leaves through the pause menu.
        string output = Harness.Play(string.Join("\n", "tap Buy Lives Pack", "tap Buy Currency Pack", "tap Play", "wait 2",
            "press Throttle", "wait 0.5", "release Throttle", "trigger Checkpoint 1 | Body", "trigger Checkpoint 2a | Body",
            "trigger Finish | Body", "wait 1", "tap Replay", "wait 2", "press Escape", "wait 0.1", "release Escape", "tap Pause Menu"));

        // Keeps the "Analytics " lines, drops that 10-character prefix, and cuts at the last " {",
        // so only the event name is left without its parameters.
        string[] events = output.Split('\n').Where(l => l.StartsWith("Analytics ")).Select(l => l.Substring(10, l.LastIndexOf(" {") - 10)).ToArray();
        // The number in the purchase events counts attempts: each pack here is settled on its
        // first try.
        Assert.Equal(new[]
        {
            "attempting_purchase_Lives Pack", "successfull_purchase_1_Lives Pack",
            "attempting_purchase_Currency Pack", "failed_purchase_1_Currency Pack",
            "play_level_desert-1", "completed_level_desert-1", "replay_level_desert-1", "play_level_desert-1", "goto_menu_level_desert-1",
            "exit_level_desert-1", // when the game quits
        }, events);
    }

    [Fact]
    public void LinksOpenThePlatformsUrlElseTheDefaultAsAdUnitsTakeThePlatformsIds()
    {
        // The Android URLs are used for Privacy and Rate; About opens the default URL.
        string output = Harness.Play("tap Privacy\ntap About\ntap Rate");

        Assert.Contains("OpenURL https://studio.example/android/privacy", Harness.After(output, "tap Privacy"));
        Assert.Contains("OpenURL https://studio.example/about", Harness.After(output, "tap About"));
        Assert.Contains("OpenURL https://studio.example/android/rate", Harness.After(output, "tap Rate"));

        // Boots again to read the settings directly under IPhonePlayer; the finally block sets
        // Android back so later tests run on the same platform as the others.
        Harness.Boot();
        try
        {
            Application.platform = RuntimePlatform.IPhonePlayer;
            Assert.Equal("https://studio.example/ios/privacy https://studio.example/ios/about",
                OtherSettings.PrivacyPolicyUrl + " " + OtherSettings.AboutUsUrl);
            // The interstitial ad unit id switches with the platform as well.
            Assert.Equal("ca-app-pub-0000000000000000/5555555555", AdmobAdsSettings.Instance.InterstitialId);
        }
        finally
        {
            Application.platform = RuntimePlatform.Android;
        }
    }

    [Fact]
    public void RejectingTheCurrencyPromptLogsTheRejectedPurchase()
    {
        // With 20 currency saved, buying the lives pack raises the currency prompt, and rejecting
        // it logs both the rejection and a failed first attempt.
        string output = Harness.Play("tap Buy Lives Pack\ntap Reject Button", Harness.Prefs(new Dictionary<string, object> { { "currency-total", 20 } }));

        Assert.Contains("Analytics rejected_currency_promt_Lives Pack", Harness.After(output, "tap Reject Button"));
        Assert.Contains("Analytics failed_purchase_1_Lives Pack", Harness.After(output, "tap Reject Button"));
    }

    [Fact]
    public void InterstitialCooldownRunsFromTheCloseWithTheGivenOrRemoteDelay()
    {
        // The config file is set only for the boot, where the 2 s delay is read, then cleared so
        // later boots read none.
        FirebaseRemoteConfig.RemoteConfigFile = Config("{\"interstitial_delay\": 2}");
        try
        {
            Harness.Boot();
        }
        finally
        {
            FirebaseRemoteConfig.RemoteConfigFile = null;
        }

        AdmobAdsManager ads = AdmobAdsManager.Instance;
        AdvertManager adverts = AdvertManager.Instance;
        // Loads an interstitial and waits for it, then pushes the last-shown time far into the
        // past so the first show meets no cooldown.
        ads.LoadInterstitial();
        Harness.Wait(0.1f);
        Harness.Set(adverts, "_lastTimeSinceInterstitialShown", float.MinValue);
        // Counts a show as done when the ad is no longer ready after the call. The 0.1 s wait lets
        // the ad close and the next one load, so each call starts ready.
        bool Shows(Action show)
        {
            Assert.True(ads.IsInterstitialReady());
            show();
            bool shown = !ads.IsInterstitialReady();
            Harness.Wait(0.1f); // closes, then the next one loads
            return shown;
        }

        // The first call with a 4 s delay shows; the second, 0.1 s after the close, is refused.
        Assert.True(Shows(() => adverts.ShowInterstitial(4f)));
        Assert.False(Shows(() => adverts.ShowInterstitial(4f)));

        // Closed 5 s after it was shown: the cooldown counts from the close.
        Harness.Wait(4f);
        // About 4.1 s after the last close, so it shows; it is not ready again until it closes.
        adverts.ShowInterstitial(4f);
        Assert.False(ads.IsInterstitialReady());
        try
        {
            // One 5 s frame advances the clock while the ad is open, so it closes 5 s after it was
            // shown; the finally block sets 60 frames per second back.
            Engine.FrameTime = 5f;
            Engine.Frame();
        }
        finally
        {
            Engine.FrameTime = 1f / 60f;
        }

        Harness.Wait(0.1f);
        // 0.1 s after that close, both the given 4 s delay and, with false, the remote 2 s delay
        // refuse. After 1.9 s more, false passes; true shows even right after a close.
        Assert.False(Shows(() => adverts.ShowInterstitial(4f)));
        Assert.False(Shows(() => adverts.ShowInterstitial(false)));
        Harness.Wait(1.9f);
        Assert.True(Shows(() => adverts.ShowInterstitial(false)));
        Assert.True(Shows(() => adverts.ShowInterstitial(true)));
    }

    [Fact]
    public void FailedInterstitialLoadIsRetriedUntilOneLoadsAndAReplacedBannerLoadsAnew()
    {
        Harness.Boot();
        AdmobAdsManager ads = AdmobAdsManager.Instance;
        try
        {
            // While FailLoads is set, loads fail. Once it is cleared, the interstitial is ready
            // within 0.1 s without another LoadInterstitial call, so the failed load is retried.
            AdsStandIn.FailLoads = true;
            ads.LoadInterstitial();
            Harness.Wait(0.1f);
            Assert.False(ads.IsInterstitialReady());
            AdsStandIn.FailLoads = false;
            Harness.Wait(0.1f);
            Assert.True(ads.IsInterstitialReady());

            // Replaced while its load is in flight: the old view is destroyed and the new one loads.
            ads.LoadBanner(GoogleMobileAds.Api.AdSize.MediumRectangle, AdPosition.Bottom);
            // No wait between the two banner loads, so the second replaces a view whose load is
            // still in flight; the old view is kept to check that it was destroyed.
            ads.LoadBanner();
            var old = Harness.Get<BannerView>(ads, "_bannerAd");
            ads.LoadBanner(GoogleMobileAds.Api.AdSize.MediumRectangle, AdPosition.Top);
            ads.LoadBanner();
            Harness.Wait(0.1f);
            Assert.True(Harness.Get<bool>(old, "Destroyed"));
            Assert.True(Harness.Get<BannerView>(ads, "_bannerAd").IsLoaded());
        }
        finally
        {
            // Cleared in finally, so a failed assert cannot leave loads failing for other tests.
            AdsStandIn.FailLoads = false;
        }
    }

    [Fact]
    public void AppStorePurchaseFailsWithItsReasonUnlessPaid()
    {
        Harness.Boot();
        var results = new List<string>();
        Action<bool, string> record = (paid, reason) => results.Add(paid + " " + reason);
        InAppPurchaseManager store = InAppPurchaseManager.Instance;

        // The first purchase comes before the store is ready and fails as not initialized. After
        // the wait, an unknown id fails at lookup and an unpaid purchase is declined; with
        // PayNextPurchase set, the result is true with an empty reason.
        store.PurchaseProduct("currency_pack", record);
        Harness.Wait(0.1f);
        store.PurchaseProduct("unknown_pack", record);
        store.PurchaseProduct("currency_pack", record);
        Harness.Wait(0.1f);
        StoreStandIn.PayNextPurchase = true;
        store.PurchaseProduct("currency_pack", record);
        Harness.Wait(0.1f);

        Assert.Equal(new[]
        {
            "False Store manager not initialized",
            "False BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase",
            "False Purchase failed PaymentDeclined", "True ",
        }, results);
    }

    [Fact]
    public void StoreAnalyticsMergesASecondAttemptLogsAThirdAndAnOpenCurrencyAttemptOnTheNextResult()
    {
        Harness.Boot();
        StoreAnalytics store = StoreAnalytics.Instance;
        // Clears the recorded events so that only the calls below are compared.
        Analytics.Events.Clear();

        // The second "blue" joins the same attempt, with no new attempting event. The third logs
        // failed_purchase_3 and starts a fresh attempt that stays open.
        store.LogNewPurchase("blue");
        store.LogNewPurchase("blue");
        store.LogNewPurchase("blue");
        store.LogNewPurchase("gold");
        store.LogPurchaseCurrencyCostResult("gold", 500, false); // stays open; prompt results are tested through the Player
        store.LogNewPurchase("red");
        // red's result first settles the open gold attempt as failed_purchase_1, then logs red's
        // success.
        store.LogPurchaseCurrencyCostResult("red", 0, true);
        // A sequence started by name (the open blue one) has no product: a cost's result passes it by.
        var currencyPack = Resources.Load<BaseProductData>("Store/Currency Pack");
        var lives = Resources.Load<BaseProductData>("Store/Lives Pack");
        // Purchases started from product data are settled by their cost results: the unpaid
        // Currency Pack fails and the Lives Pack paid with currency succeeds.
        store.LogNewPurchase(currencyPack);
        store.LogPurchaseCostResult(currencyPack.Cost, "in_app_purchase", false, "unpaid");
        store.LogNewPurchase(lives);
        store.LogPurchaseCurrencyCostResult(lives.Cost, 50, true);

        Assert.Equal(new[]
        {
            "attempting_purchase_blue", "failed_purchase_3_blue", "attempting_purchase_blue",
            "attempting_purchase_gold", "attempting_purchase_red", "failed_purchase_1_gold", "successfull_purchase_1_red",
            "attempting_purchase_Currency Pack", "failed_purchase_1_Currency Pack", "attempting_purchase_Lives Pack", "successfull_purchase_1_Lives Pack",
        }, Analytics.Events.Select(e => e.Name));
    }

    [Fact]
    public void LevelAnalyticsSendsMenuAndExitEventsOnlyForALoggedLevel()
    {
        Harness.Boot();
        Analytics.Events.Clear();
        LevelAnalytics analytics = LevelAnalytics.Instance;
        // No level has been logged, so neither the return to menu nor destroying the object (done
        // by the 0.1 s wait) sends an event.
        analytics.LogReturnToMenu();
        UnityEngine.Object.Destroy(analytics.gameObject);
        Harness.Wait(0.1f);
        Assert.Empty(Analytics.Events);

        Harness.Boot();
        analytics = LevelAnalytics.Instance;
        // Once a level is logged as started, destroying the object sends its exit event.
        analytics.LogLevelStarted(WorldSettings.Instance.LevelCollections[0].Levels[0]);
        UnityEngine.Object.Destroy(analytics.gameObject);
        Harness.Wait(0.1f);
        Assert.Equal(new[] { "play_level_desert-1", "exit_level_desert-1" }, Analytics.Events.Select(e => e.Name));
    }

    [Fact]
    public void AssetBundleManagerKeepsADownloadedSceneBundleAndAFailedDownloadChangesNothing()
    {
        // Saves the proxy setting for restoring later; pointing http_proxy at the local server
        // routes the bundle downloads to it.
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        InHouseAdServer server = InHouseAdServer.Start(Path.Combine(Harness.Root, "Assets", "Server"));
        try
        {
            Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
            Harness.Boot();
            // A level whose bundle holds a single scene, "Forest 2".
            LevelData remote = WorldSettings.Instance.LevelCollections[1].Levels[1];
            AssetBundleManager bundles = AssetBundleManager.Instance;
            bundles.StartCoroutine(bundles.LoadAssetBundleForScene(remote));
            Harness.Wait(0.1f);
            var bundle = Harness.Get<AssetBundle>(bundles, "_loadedBundle");
            Assert.Equal("Assets/Scenes/Forest 2.unity", Assert.Single(bundle.GetAllScenePaths()));
            bundles.StartCoroutine(bundles.LoadAssetBundleForScene(remote)); // already loaded: not downloaded again
            Harness.Wait(0.1f);
            Assert.Same(bundle, Harness.Get<AssetBundle>(bundles, "_loadedBundle"));

            // With the server stopped, another level's download fails, and the bundle already
            // loaded is kept.
            server.Dispose();
            var other = new LevelData();
            Harness.Set(other, "_assetBundleUrl", "http://levels.studio.example/forest-3.bundle");
            bundles.StartCoroutine(bundles.LoadAssetBundleForScene(other));
            Harness.Wait(0.1f);
            Assert.Same(bundle, Harness.Get<AssetBundle>(bundles, "_loadedBundle"));
        }
        finally
        {
            server.Dispose();
            Environment.SetEnvironmentVariable("http_proxy", proxy);
        }
    }

    [Fact]
    public void InHouseAdsReportNoInventoryServerErrorAndUnreachableServer()
    {
        // Copies one banner image into a fresh folder and starts with an empty promotions list, so
        // the first load reports "No inventory."
        string folder = Directory.CreateTempSubdirectory("game-test-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "banners"));
        File.Copy(Path.Combine(Harness.Root, "Assets", "Server", "banners", "320x50.png"), Path.Combine(folder, "banners", "320x50.png"));
        string promotions = Path.Combine(folder, "com.studio.game.json");
        File.WriteAllText(promotions, "{\"error\": false, \"promotions\": []}");
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        InHouseAdServer server = InHouseAdServer.Start(folder);
        try
        {
            Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
            Harness.Boot();
            var failures = new List<string>();
            var loaded = new List<AdBannerData>();
            InHouseAdsManager ads = InHouseAdsManager.Instance; // loads on start
            ads.OnAdFailedToLoadEvent.AddListener(failures.Add);
            ads.OnAdLoadedEvent.AddListener(loaded.Add);
            void Load(string json)
            {
                if (json != null)
                    File.WriteAllText(promotions, json);
                ads.LoadAd(AdSize.MobileLeaderboard);
                Harness.Wait(0.1f);
            }

            // Lets the load run on start finish, which reports the empty list.
            Harness.Wait(0.1f);
            Load("{\"error\": true, \"message\": \"Server busy\"}");
            Load("<html>Bad gateway</html>"); // reported, and later loads still go
            // A valid promotion with banners in two sizes, both pointing to the same image.
            File.WriteAllText(promotions, "{\"error\": false, \"promotions\": [{\"target\": \"https://studio.example/t\", \"banners\": " +
                "{\"320x50\": \"http://promotion.studio.example/banners/320x50.png\", \"320x100\": \"http://promotion.studio.example/banners/320x50.png\"}}]}");
            // A medium banner on screen takes no ad of another size.
            var medium = new GameObject("Medium Banner");
            // Attaches an InHouseBanner and sets its private fields; its image must stay empty, as
            // checked after the loads.
            Harness.Add<InHouseBanner>(medium, "_adSize", AdSize.MediumRectangle, "_rawImage", medium.AddComponent<UnityEngine.UI.RawImage>(),
                "_button", medium.AddComponent<UnityEngine.UI.Button>());
            // Both sizes are loaded in this round and the leaderboard is loaded again after it,
            // giving three loaded events before the stopped server causes the last failure.
            ads.LoadAd(AdSize.LargeMobileBanner); // a second size while the first is in flight
            Load(null);
            // Keeps the first texture so it can be checked after the refresh; Unity's == null is
            // true for a destroyed object.
            Texture2D first = ads[AdSize.MobileLeaderboard].Texture2D;
            Load(null);
            server.Dispose();
            Load(null);

            // Failures arrive in order: the empty list, the server's own message, the unreadable
            // reply, and the stopped server.
            Assert.Equal(new[] { "No inventory.", "Server busy", "The server response could not be deserialize.", "Cannot connect to destination host" }, failures);
            Assert.Equal(3, loaded.Count);
            Assert.Equal("https://studio.example/t", loaded[0].Url);
            Assert.Equal("320x50.png", loaded[0].Texture2D.name);
            Assert.True(ads.IsAdReady(AdSize.LargeMobileBanner));
            Assert.Null(medium.GetComponent<UnityEngine.UI.RawImage>().texture);
            Assert.True(first == null && ads[AdSize.MobileLeaderboard].Texture2D != null); // the refreshed banner's old texture is released
        }
        finally
        {
            server.Dispose();
            Environment.SetEnvironmentVariable("http_proxy", proxy);
        }
    }
}
