/*
 * Wraps the Google Mobile Ads SDK behind one eagerly built instance that owns a banner, an
 * interstitial and a rewarded video ad. The private constructor reads the shared settings, creates
 * each ad only when its format is enabled and has an id, and hooks internal handlers onto it. The
 * Load methods send a request, adding test devices in test mode, and set a loading flag for that
 * format. The SDK's loaded or failed callbacks clear that flag, and its failed or closed callbacks
 * request again. The public events pass subscriptions on to the SDK objects, and the Show methods
 * display an interstitial or rewarded ad only once the SDK reports it loaded.
 */
using System;
using GoogleMobileAds.Api;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

namespace VelraVel.Ads.Admob.Runtime
{
    public sealed class AdmobAdsManager
    {
        /// <summary>
        /// Each flag is set after its format's LoadAd call and cleared by that format's loaded or
        /// failed callback. While a flag is true, the matching Load method logs and returns without
        /// sending another request.
        /// </summary>
        private bool _loadingBannerAd;
        private bool _loadingInterstitialAd;
        private bool _loadingRewardedInterstitialAd;

        /// <summary>
        /// Created by the class's static initialisation, so the constructor and its settings load
        /// run no later than the first access to a static field, including the one in
        /// InitialiseOnLoad.
        /// </summary>
        private static readonly AdmobAdsManager _instance = new AdmobAdsManager();
        /// <summary>
        /// Has no initialiser, so the value the constructor stores while _instance is being built
        /// stays in place. Static initialisers run in textual order, so writing "= null" here would
        /// run after _instance's initialiser and wipe the loaded settings.
        /// </summary>
        private static AdmobAdsSettings _settings;

        // Ads
        private BannerView _bannerAd;
        /// <summary>
        /// Readonly, so only the constructor can create the interstitial and rewarded ads. Unlike
        /// the banner they can never be replaced, and a format left out at construction stays null
        /// for the life of the instance.
        /// </summary>
        private readonly InterstitialAd _interstitialAd;
        private readonly RewardBasedVideoAd _rewardedInterstitialAd;

        #region Event Wrappers

        /// <summary>
        /// Subscriptions go straight to the current banner view's event. If no banner exists yet,
        /// the handler is dropped with only a log. Handlers on a view that LoadBanner(AdSize,
        /// AdPosition) later replaces are not moved to the new view, so callers must subscribe
        /// again after a replacement.
        /// </summary>
        public event EventHandler<EventArgs> OnBannerAdLoaded
        {
            add
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be added.");
                    return;
                }

                _bannerAd.OnAdLoaded += value;
            }
            remove
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be removed.");
                    return;
                }

                _bannerAd.OnAdLoaded -= value;
            }
        }

        public event EventHandler<EventArgs> OnBannerAdClosed
        {
            add
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be added.");
                    return;
                }

                _bannerAd.OnAdClosed += value;
            }
            remove
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be removed.");
                    return;
                }

                _bannerAd.OnAdClosed -= value;
            }
        }

        public event EventHandler<AdFailedToLoadEventArgs> OnBannerAdFailedToLoad
        {
            add
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be added.");
                    return;
                }

                _bannerAd.OnAdFailedToLoad += value;
            }
            remove
            {
                if (_bannerAd == null)
                {
                    Debug.Log("The banner ad was not initialised. The event will not be removed.");
                    return;
                }

                _bannerAd.OnAdFailedToLoad -= value;
            }
        }

        /// <summary>
        /// Same forwarding as the banner events. Because the interstitial is fixed at construction,
        /// a handler dropped here for a null ad can never be attached later.
        /// </summary>
        public event EventHandler<EventArgs> OnInterstitialAdLoaded
        {
            add
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _interstitialAd.OnAdLoaded += value;
            }
            remove
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _interstitialAd.OnAdLoaded -= value;
            }
        }

        public event EventHandler<EventArgs> OnInterstitialAdClosed
        {
            add
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _interstitialAd.OnAdClosed += value;
            }
            remove
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _interstitialAd.OnAdClosed -= value;
            }
        }

        public event EventHandler<AdFailedToLoadEventArgs> OnInterstitialAdFailedToLoad
        {
            add
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _interstitialAd.OnAdFailedToLoad += value;
            }
            remove
            {
                if (_interstitialAd == null)
                {
                    Debug.Log("The interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _interstitialAd.OnAdFailedToLoad -= value;
            }
        }

        /// <summary>
        /// Forwards to the rewarded video object taken from the SDK's static Instance. A handler
        /// dropped for a null field stays dropped for the same reason as the interstitial's.
        /// </summary>
        public event EventHandler<EventArgs> OnRewardedInterstitialAdLoaded
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdLoaded += value;
            }
            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdLoaded -= value;
            }
        }

        public event EventHandler<EventArgs> OnRewardedInterstitialAdClosed
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdClosed += value;
            }
            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdClosed -= value;
            }
        }

        /// <summary>
        /// Maps onto the SDK's OnAdRewarded, so handlers receive the Reward the SDK reports when
        /// the user earns it.
        /// </summary>
        public event EventHandler<Reward> OnRewardedInterstitialAdCompleted
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdRewarded += value;
            }
            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdRewarded -= value;
            }
        }

        public event EventHandler<AdFailedToLoadEventArgs> OnRewardedInterstitialAdFailedToLoad
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdFailedToLoad += value;
            }
            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.Log("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdFailedToLoad -= value;
            }
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// If settings cannot be loaded, the constructor returns before creating any ad, so most
        /// members then fall through to their null checks.
        /// </summary>
        private AdmobAdsManager()
        {
            if (_settings == null)
            {
                _settings = ResourceSingleton<AdmobAdsSettings>.Instance;

                if (_settings == null)
                {
                    Debug.Log("Settings could not be loaded.");
                    return;
                }
            }

            // Converts pixels to density-independent units, with 160 dpi as 1. For example, 320
            // dpi gives a ratio of 2. An unknown density (0) counts as 160 dpi.
            var ratio = Screen.dpi > 0 ? Screen.dpi / 160f : 1f;
            // Left margin of 2.5% of the screen width, expressed in dp. Example: 1080 px at 320
            // dpi gives ratio 2, so 1080 * 0.025 / 2 = 13.5, which becomes 13 when cast below.
            var x = Screen.width * 0.025f / ratio;
            // Pixels left over after a medium rectangle, whose dp height is scaled to pixels by
            // ratio. The halving and division below centre it vertically in dp. Example: 1920 px
            // high, ratio 2 and a 250 dp height give (1920 - 500) / 2 / 2 = 355.
            var y = Screen.height - ratio * AdSize.MediumRectangle.Height;
            y = y / 2; // To convert to the top half
            y = y / ratio; // To convert to the similar units to x (dp)

            // The banner is created only when it is enabled and has an id. Otherwise it stays null
            // until LoadBanner(AdSize, AdPosition) creates one.
            if (_settings.ShowBanner && !string.IsNullOrEmpty(_settings.BannerId))
                _bannerAd = new BannerView(_settings.BannerId, AdSize.MediumRectangle, (int)x, (int)y);

            if (_bannerAd != null)
            {
                _bannerAd.OnAdLoaded += BannerAdLoaded;
                _bannerAd.OnAdClosed += ReloadBannerAd;
                _bannerAd.OnAdFailedToLoad += BannerAdOnFailedToLoad;
                // Starts hidden, so the banner appears only after ShowBanner is called.
                _bannerAd.Hide();
            }

            if (_settings.ShowInterstitial && !string.IsNullOrEmpty(_settings.InterstitialId))
                _interstitialAd = new InterstitialAd(_settings.InterstitialId); // Make sure that this is a test ad before launching the app or you will be charged >,<

            if (_interstitialAd != null)
            {
                _interstitialAd.OnAdLoaded += InterstitialAdLoaded;
                _interstitialAd.OnAdClosed += ReloadInterstitialAd;
                _interstitialAd.OnAdFailedToLoad += InterstitialAdOnFailedToLoad;
            }

            // The id checked here is not stored on the object. LoadRewardedInterstitial passes it
            // with every LoadAd call instead.
            if (_settings.ShowRewardedInterstitial && !string.IsNullOrEmpty(_settings.RewardedInterstitialId))
                _rewardedInterstitialAd = RewardBasedVideoAd.Instance; // Make sure that this is a test ad before launching the app or you will be charged >,<
            
            if (_rewardedInterstitialAd != null)
            {
                _rewardedInterstitialAd.OnAdLoaded += RewardedInterstitialAdLoaded;
                _rewardedInterstitialAd.OnAdClosed += ReloadRewardedInterstitialAd;
                _rewardedInterstitialAd.OnAdFailedToLoad += RewardedInterstitialAdOnFailedToLoad;
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// The loaded callbacks only clear their flag and never show the ad, so display stays under
        /// the caller's control.
        /// </summary>
        private void BannerAdLoaded(object sender, EventArgs e)
        {
            _loadingBannerAd = false;
        }
        
        private void InterstitialAdLoaded(object sender, EventArgs e)
        {
            _loadingInterstitialAd = false;
        }

        private void RewardedInterstitialAdLoaded(object sender, EventArgs e)
        {
            _loadingRewardedInterstitialAd = false;
        }
        
        /// <summary>
        /// Requests the next ad as soon as the user closes the current one, so a later Show call
        /// can find one already loaded. For the banner, this also hides the view, because
        /// LoadBanner calls Hide.
        /// </summary>
        private void ReloadBannerAd(object sender, EventArgs eventArgs)
        {
            LoadBanner();
        }

        private void ReloadInterstitialAd(object sender, EventArgs eventArgs)
        {
            LoadInterstitial();    
        }

        private void ReloadRewardedInterstitialAd(object sender, EventArgs eventArgs)
        {
            LoadRewardedInterstitial();
        }
        
        /// <summary>
        /// The flag must be cleared before calling LoadBanner, or its loading guard would reject
        /// the retry. Each failure sends one new request straight away, so repeated failures keep
        /// requesting.
        /// </summary>
        private void BannerAdOnFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
        {
            _loadingBannerAd = false;
            LoadBanner();
        }

        private void InterstitialAdOnFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
        {
            _loadingInterstitialAd = false;
            LoadInterstitial();
        }
        
        private void RewardedInterstitialAdOnFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
        {
            _loadingRewardedInterstitialAd = false;
            LoadRewardedInterstitial();
        }
        #endregion


        #region Loaders

        /// <summary>
        /// Sends a request only when a banner exists, settings load, ShowBanner is true and no
        /// request is in flight. If any check fails, it returns without requesting.
        /// </summary>
        public void LoadBanner()
        {
            if (_bannerAd == null)
                return;
            
            if (_settings == null)
            {
                _settings = ResourceSingleton<AdmobAdsSettings>.Instance;

                if (_settings == null)
                {
                    Debug.Log("Settings could not be loaded.");
                    return;
                }
            }
            
            // Do not load the banner if the platform does not want to show it
            if (!_settings.ShowBanner)
                return;
            
            // The banner is already being loaded
            if (_loadingBannerAd)
            {
                Debug.Log("A banner ad is already being loaded.");
                return;
            }

            AdRequest.Builder builder = new AdRequest.Builder();

            // Add the devices for testing mode
            if (_settings.IsTestMode)
            {
                // In test mode DeviceIds must not be null, because foreach over null throws. Null
                // or empty entries are skipped.
                foreach (var deviceId in _settings.DeviceIds)
                {
                    if (!string.IsNullOrEmpty(deviceId))
                        builder.AddTestDevice(deviceId);
                }
            }
            
            // Calling Hide right after LoadAd keeps a freshly loaded banner off screen until
            // ShowBanner. The flag is set only after LoadAd returns, so if that call throws, the
            // flag stays false.
            _bannerAd.LoadAd(builder.Build());
            _bannerAd.Hide();
            _loadingBannerAd = true;
        }

        /// <summary>
        /// Replaces the banner with one at the given size and position. The old view's handlers are
        /// detached and the view destroyed, and a load it had in flight no longer blocks the next.
        /// This method does not request an ad, so LoadBanner() has to follow.
        /// </summary>
        public void LoadBanner(AdSize adSize, AdPosition adPosition)
        {
            // The internal handlers are detached before Destroy, so the old view can no longer
            // clear the flag or trigger reloads.
            if (_bannerAd != null)
            {
                _bannerAd.OnAdLoaded -= BannerAdLoaded;
                _bannerAd.OnAdClosed -= ReloadBannerAd;
                _bannerAd.OnAdFailedToLoad -= BannerAdOnFailedToLoad;
                _bannerAd.Destroy();
                _bannerAd = null;
                _loadingBannerAd = false;
            }

            if (_settings == null)
            {
                _settings = ResourceSingleton<AdmobAdsSettings>.Instance;

                if (_settings == null)
                {
                    Debug.Log("Settings could not be loaded.");
                    return;
                }
            }

            // If the banner is disabled or has no id, the method returns with _bannerAd null.
            // ShowBanner, LoadBanner and the banner events then do nothing until a later call here
            // succeeds.
            if (_settings.ShowBanner && !string.IsNullOrEmpty(_settings.BannerId))
                _bannerAd = new BannerView(_settings.BannerId, adSize, adPosition);
            else
                return;

            if (_bannerAd == null)
                return;
            
            _bannerAd.OnAdLoaded += BannerAdLoaded;
            _bannerAd.OnAdClosed += ReloadBannerAd;
            _bannerAd.OnAdFailedToLoad += BannerAdOnFailedToLoad;
            _bannerAd.Hide();
        }
        
        /// <summary>
        /// Uses the same guard order as LoadBanner but has no Hide step, since an interstitial
        /// appears only through ShowInterstitial.
        /// </summary>
        public void LoadInterstitial()
        {
            if (_interstitialAd == null)
                return;
            
            if (_settings == null)
            {
                _settings = ResourceSingleton<AdmobAdsSettings>.Instance;

                if (_settings == null)
                {
                    Debug.Log("Settings could not be loaded.");
                    return;
                }
            }
            
            // Do not load the interstitial if the platform does not want to show it
            if (!_settings.ShowInterstitial)
                return;
            
            // The interstitial is already being loaded
            if (_loadingInterstitialAd)
            {
                Debug.Log("An interstitial ad is already being loaded.");
                return;
            }

            AdRequest.Builder builder = new AdRequest.Builder();

            // Add the devices for testing mode
            if (_settings.IsTestMode)
            {
                foreach (var deviceId in _settings.DeviceIds)
                {
                    if (!string.IsNullOrEmpty(deviceId))
                        builder.AddTestDevice(deviceId);
                }
            }
            
            _interstitialAd.LoadAd(builder.Build());
            _loadingInterstitialAd = true;
        }

        /// <summary>
        /// Uses the same guard order as LoadInterstitial, checked against the rewarded format's
        /// flags.
        /// </summary>
        public void LoadRewardedInterstitial()
        {
            if (_rewardedInterstitialAd == null)
                return;
            
            if (_settings == null)
            {
                _settings = ResourceSingleton<AdmobAdsSettings>.Instance;

                if (_settings == null)
                {
                    Debug.Log("Settings could not be loaded.");
                    return;
                }
            }
            
            // Do not load the rewarded interstitial if the platform does not want to show it
            if (!_settings.ShowRewardedInterstitial)
                return;
            
            // The rewarded interstitial is already being loaded
            if (_loadingRewardedInterstitialAd)
            {
                Debug.Log("A rewarded interstitial ad is already being loaded.");
                return;
            }

            AdRequest.Builder builder = new AdRequest.Builder();

            // Add the devices for testing mode
            if (_settings.IsTestMode)
            {
                foreach (var deviceId in _settings.DeviceIds)
                {
                    if (!string.IsNullOrEmpty(deviceId))
                        builder.AddTestDevice(deviceId);
                }
            }
            
            // The ad unit id goes with each request because the object was obtained without one.
            _rewardedInterstitialAd.LoadAd(builder.Build(),
                ResourceSingleton<AdmobAdsSettings>.Instance.RewardedInterstitialId);
            _loadingRewardedInterstitialAd = true;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no banner exists, and does not check whether an ad has loaded.
        /// </summary>
        public void ShowBanner()
        {
            if (_bannerAd != null)
                _bannerAd.Show();
        }

        public void HideBanner()
        {
            if (_bannerAd != null)
                _bannerAd.Hide();
        }

        /// <summary>
        /// Shows only when IsInterstitialReady passes. Otherwise it returns after that method's log
        /// and does not start a load.
        /// </summary>
        public void ShowInterstitial()
        {
            if (!IsInterstitialReady())
                return;

            _interstitialAd.Show();
        }
        
        public void ShowRewardedInterstitial()
        {
            if (!IsRewardedInterstitialReady())
                return;

            _rewardedInterstitialAd.Show();
        }

        /// <summary>
        /// A missing ad and an ad that has not loaded yet both return false, with different logs,
        /// so the result alone does not tell them apart.
        /// </summary>
        public bool IsInterstitialReady()
        {
            if (_interstitialAd == null)
            {
                Debug.Log("The interstitial ad was not initialised.");
                return false;
            }
            
            if (!_interstitialAd.IsLoaded())
            {
                Debug.Log("The interstitial ad is not ready yet.");
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Same two checks as IsInterstitialReady, applied to the rewarded ad.
        /// </summary>
        public bool IsRewardedInterstitialReady()
        {
            if (_rewardedInterstitialAd == null)
            {
                Debug.Log("The rewarded interstitial ad was not initialised.");
                return false;
            }
            
            if (!_rewardedInterstitialAd.IsLoaded())
            {
                Debug.Log("The rewarded interstitial ad is not ready yet.");
                return false;
            }
            
            return true;
        }
        #endregion
        
        
        /// <summary>
        /// Always returns the instance created during static initialisation. The constructor is
        /// private and is called only there.
        /// </summary>
        public static AdmobAdsManager Instance
        {
            get => _instance;
        }
        
        /// <summary>
        /// Runs once after the first scene loads. It reads _settings directly, which works only if
        /// the Instance initialiser has already loaded them; without settings it loads nothing.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitialiseOnLoad()
        {
            Debug.Log("Here");
            
            if (_settings == null)
                return;

            // Each Load call still runs its own guards, so a format whose Show setting is off
            // requests nothing even when its start flag is set.
            if (_settings.LoadBannerOnGameStart)
                Instance.LoadBanner();
            
            if (_settings.LoadInterstitialOnGameStart)
                Instance.LoadInterstitial();
            
            if (_settings.LoadRewardedInterstitialOnGameStart)
                Instance.LoadRewardedInterstitial();
        }
    }
}
