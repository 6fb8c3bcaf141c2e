/*
 * Wraps the Google Mobile Ads interstitial and rewarded video objects behind one process-wide
 * instance, built by the static constructor from the platform's AdmobAdsSettings. An ad object
 * exists only when its show flag is on and its id is not empty. Every load, show, readiness check
 * and forwarded event accessor first checks for null and logs or returns quietly when the object
 * is missing. After start-up the Unity load hook may request the first ads, and closing an ad
 * triggers a fresh load so another one is ready next time. Load failures are relayed through the
 * class's own events as AdmobAdsFailedToLoadEventArgs carrying only the SDK message.
 */
namespace VelraVel.Common.Runtime.Ads.Admob
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    using VelraVel.Common.Runtime.Attributes;
    using VelraVel.Common.Runtime.Utils;

    using GoogleMobileAds.Api;

    using EventArgs = System.EventArgs;

    public sealed class AdmobAdsManager
    {
        /// <summary>
        /// Assigned once by the static constructor, so the first touch of the type builds the
        /// manager and subscribes its internal handlers.
        /// </summary>
        private static readonly AdmobAdsManager _instance;

        /// <summary>
        /// Backing delegates for the two failure events. These live here rather than on the SDK
        /// objects, so subscriptions are kept even when the matching ad object is null.
        /// </summary>
        private event EventHandler<AdmobAdsFailedToLoadEventArgs> _onInterstitialAdFailedToLoad;
        private event EventHandler<AdmobAdsFailedToLoadEventArgs> _onRewardedInterstitialAdFailedToLoad;

        /// <summary>
        /// Null when interstitials are switched off or no interstitial id is set for the platform,
        /// and it stays null for the life of the process.
        /// </summary>
        private readonly InterstitialAd _interstitialAd;
        /// <summary>
        /// Holds the SDK's shared RewardBasedVideoAd instance, not a new object, so its unit id is
        /// passed with each load instead of at construction.
        /// </summary>
        private readonly RewardBasedVideoAd _rewardedInterstitialAd;

        /// <summary>
        /// Forwards subscriptions straight to the SDK object's OnAdLoaded. If the ad object is null
        /// the handler is dropped with a log line, so subscribing never throws but may have no
        /// effect.
        /// </summary>
        public event EventHandler<EventArgs> OnInterstitialAdLoaded
        {
            add
            {
                if (_interstitialAd == null)
                {
                    Debug.LogFormat("The interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _interstitialAd.OnAdLoaded += value;
            }

            remove
            {
                if (_interstitialAd == null)
                {
                    Debug.LogFormat("The interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _interstitialAd.OnAdLoaded -= value;
            }
        }

        /// <summary>
        /// Handlers added here run after the manager's own reload handler, because that one was
        /// subscribed in the constructor and a multicast delegate calls its handlers in
        /// subscription order.
        /// </summary>
        public event EventHandler<EventArgs> OnInterstitialAdClosed
        {
            add
            {
                if (_interstitialAd == null)
                {
                    Debug.LogFormat("The interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _interstitialAd.OnAdClosed += value;
            }

            remove
            {
                if (_interstitialAd == null)
                {
                    Debug.LogFormat("The interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _interstitialAd.OnAdClosed -= value;
            }
        }

        public event EventHandler<EventArgs> OnRewardedInterstitialAdLoaded
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdLoaded += value;
            }

            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be removed.");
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
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdClosed += value;
            }

            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdClosed -= value;
            }
        }

        /// <summary>
        /// Raised with the SDK Reward when a rewarded ad has been watched far enough to pay out,
        /// with the same null handling as the other forwarded events.
        /// </summary>
        public event EventHandler<Reward> OnRewardedInterstitialCompleted
        {
            add
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be added.");
                    return;
                }

                _rewardedInterstitialAd.OnAdRewarded += value;
            }

            remove
            {
                if (_rewardedInterstitialAd == null)
                {
                    Debug.LogFormat("The rewarded interstitial ad was not initialised. The event will not be removed.");
                    return;
                }

                _rewardedInterstitialAd.OnAdRewarded -= value;
            }
        }

        /// <summary>
        /// Always accepts subscribers because the handler list is kept locally and raised by
        /// InterstitialAdOnAdFailedToLoad.
        /// </summary>
        public event EventHandler<AdmobAdsFailedToLoadEventArgs> OnInterstitialAdFailedToLoad
        {
            add { _onInterstitialAdFailedToLoad += value; }

            remove { _onInterstitialAdFailedToLoad -= value; }
        }

        public event EventHandler<AdmobAdsFailedToLoadEventArgs> OnRewardedInterstitialAdFailedToLoad
        {
            add { _onRewardedInterstitialAdFailedToLoad += value; }

            remove { _onRewardedInterstitialAdFailedToLoad -= value; }
        }

        public static AdmobAdsManager Instance { get { return _instance; } }

        /// <summary>
        /// Reads settings once. For example, ShowInterstitial true with an empty InterstitialId
        /// leaves _interstitialAd null, and every later call for that format becomes a no-op. Each
        /// created object then gets its close event hooked to a reload and its failure event hooked
        /// to a relay.
        /// </summary>
        private AdmobAdsManager()
        {
            var settings = ResourceSingleton<AdmobAdsSettings>.Instance;

            if (settings.ShowInterstitial && !string.IsNullOrEmpty(settings.InterstitialId))
            {
                _interstitialAd = new InterstitialAd(settings.InterstitialId);
            }

            if (settings.ShowRewardedInterstitial && !string.IsNullOrEmpty(settings.RewardedInterstitialId))
            {
                _rewardedInterstitialAd = RewardBasedVideoAd.Instance;
            }

            if (_interstitialAd != null)
            {
                _interstitialAd.OnAdClosed += ReloadInterstitialAd;
                _interstitialAd.OnAdFailedToLoad += InterstitialAdOnAdFailedToLoad;
            }

            if (_rewardedInterstitialAd != null)
            {
                _rewardedInterstitialAd.OnAdClosed += ReloadRewardedInterstitialAd;
                _rewardedInterstitialAd.OnAdFailedToLoad += RewardedInterstitialAdOnAdFailedToLoad;
            }
        }

        /// <summary>
        /// Runs before the first use of the type, so construction happens lazily on first access,
        /// including the access from InitialiseOnLoad.
        /// </summary>
        static AdmobAdsManager()
        {
            _instance = new AdmobAdsManager();
        }

        /// <summary>
        /// Requests a new interstitial and returns at once. Callers learn the outcome through
        /// OnInterstitialAdLoaded or OnInterstitialAdFailedToLoad. The Show flag is read again
        /// here, so a false value at call time blocks the request even though the ad object exists.
        /// </summary>
        public void LoadInterstitial()
        {
            Debug.Log("Load interstitial called.");
            if (_interstitialAd == null)
            {
                return;
            }

            var settings = ResourceSingleton<AdmobAdsSettings>.Instance;

            if (!settings.ShowInterstitial)
            {
                return;
            }

            var builder = new AdRequest.Builder();

            // In test mode every request carries the test device ids of the settings. Outside test
            // mode the list is ignored.
            if (settings.IsTestMode)
            {
                foreach (var testDeviceId in settings.DeviceIds)
                {
                    builder.AddTestDevice(testDeviceId);
                }
            }


            _interstitialAd.LoadAd(builder.Build());
        }

        /// <summary>
        /// Follows the same path as LoadInterstitial, except that the unit id is passed with each
        /// request because the SDK object is shared.
        /// </summary>
        public void LoadRewardedInterstitial()
        {
            Debug.Log("Load rewarded interstitial called.");
            if (_rewardedInterstitialAd == null)
            {
                return;
            }

            var settings = ResourceSingleton<AdmobAdsSettings>.Instance;

            if (!settings.ShowRewardedInterstitial)
            {
                return;
            }

            var builder = new AdRequest.Builder();
            if (settings.IsTestMode)
            {
                foreach (var testDeviceId in settings.DeviceIds)
                {
                    builder.AddTestDevice(testDeviceId);
                }
            }

            _rewardedInterstitialAd.LoadAd(builder.Build(), ResourceSingleton<AdmobAdsSettings>.Instance.RewardedInterstitialId);
        }

        /// <summary>
        /// Does nothing unless a loaded ad is waiting. A call made before OnInterstitialAdLoaded
        /// has fired is skipped, and only IsInterstitialReady's log line shows why.
        /// </summary>
        public void ShowInterstitial()
        {
            if (!IsInterstitialReady())
            {
                return;
            }

            _interstitialAd.Show();
        }

        /// <summary>
        /// Skipped quietly unless a rewarded ad has finished loading. The reward arrives later
        /// through OnRewardedInterstitialCompleted.
        /// </summary>
        public void ShowRewardedInterstitial()
        {
            if (!IsRewardedInterstitialReady())
            {
                return;
            }

            _rewardedInterstitialAd.Show();
        }

        /// <summary>
        /// Returns false both when the ad object was never created and when no ad has finished
        /// loading, and each case writes its own log line.
        /// </summary>
        public bool IsInterstitialReady()
        {
            if (_interstitialAd == null)
            {
                Debug.LogFormat("The interstitial ad was not initialised.");
                return false;
            }

            if (!_interstitialAd.IsLoaded())
            {
                Debug.LogFormat("The interstitial ad is not ready yet.");
                return false;
            }

            return true;
        }

        public bool IsRewardedInterstitialReady()
        {
            if (_rewardedInterstitialAd == null)
            {
                Debug.LogFormat("The rewarded interstitial ad was not initialised.");
                return false;
            }

            if (!_rewardedInterstitialAd.IsLoaded())
            {
                Debug.LogFormat("The rewarded interstitial ad is not ready yet.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unity calls this once per start, after the first scene has loaded by default. Reading
        /// Instance here triggers the static constructor. Each LoadOnGameStart flag is already
        /// false when its Show flag is off, so a disabled format is never requested.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void InitialiseOnLoad()
        {
            var settings = ResourceSingleton<AdmobAdsSettings>.Instance;

            if (settings.LoadInterstitialOnGameStart)
            {
                Instance.LoadInterstitial();
            }

            if (settings.LoadRewardedInterstitialOnGameStart)
            {
                Instance.LoadRewardedInterstitial();
            }
        }

        /// <summary>
        /// Subscribed to the interstitial's OnAdClosed in the constructor, so each closed ad
        /// immediately requests the next one.
        /// </summary>
        private void ReloadInterstitialAd(object sender, EventArgs eventArgs)
        {
            LoadInterstitial();
        }

        private void ReloadRewardedInterstitialAd(object sender, EventArgs eventArgs)
        {
            LoadRewardedInterstitial();
        }

        /// <summary>
        /// Converts the SDK failure args into AdmobAdsFailedToLoadEventArgs holding only the
        /// Message and raises it with the SDK's sender. With no subscribers the failure is dropped
        /// without a log.
        /// </summary>
        private void InterstitialAdOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
        {
            if (_onInterstitialAdFailedToLoad != null)
            {
                _onInterstitialAdFailedToLoad(sender, new AdmobAdsFailedToLoadEventArgs(adFailedToLoadEventArgs.Message));
            }
        }

        private void RewardedInterstitialAdOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs adFailedToLoadEventArgs)
        {
            if (_onRewardedInterstitialAdFailedToLoad != null)
            {
                _onRewardedInterstitialAdFailedToLoad(sender, new AdmobAdsFailedToLoadEventArgs(adFailedToLoadEventArgs.Message));
            }
        }
    }
}
