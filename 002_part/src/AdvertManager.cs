using System;
using GoogleMobileAds.Api;
using VelraVel.Ads.Admob.Runtime;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles ad retrieval and delivery
/// </summary>
public sealed class AdvertManager
{
    private static readonly AdvertManager _instance;
    private object _rewardedAdRequestSender;

    /// <summary>
    /// Starts at float.MinValue so the first interstitial is never held back: the current time
    /// minus MinValue exceeds any delay.
    /// </summary>
    private float _lastTimeSinceInterstitialShown = Single.MinValue;

    public event Action<object, bool> OnRewardedInterstitialCompleted
    {
        add => _onRewardedInterstitialCompleted += value;
        remove => _onRewardedInterstitialCompleted -= value;
    }

    private event Action<object, bool> _onRewardedInterstitialCompleted;

    private AdvertManager()
    {
        AdmobAdsManager.Instance.OnInterstitialAdClosed += HandleOnInterstitialAdClosed;
        AdmobAdsManager.Instance.OnRewardedInterstitialAdCompleted += HandleOnRewardedInterstitialCompleted;
    }

    static AdvertManager()
    {
        // Built in the static constructor, so the Admob handlers are subscribed exactly once, on
        // first use of the class.
        _instance = new AdvertManager();
    }

    public static AdvertManager Instance => _instance;

    private void HandleOnRewardedInterstitialCompleted(object sender, Reward reward)
    {
        if (_onRewardedInterstitialCompleted != null)
        {
            // Passes the stored requester instead of the Admob sender, so listeners can tell whose
            // request earned the reward. The flag is always true here.
            _onRewardedInterstitialCompleted.Invoke(_rewardedAdRequestSender, true);
        }

        // Cleared after each completion so a later reward cannot be credited to an earlier
        // requester.
        _rewardedAdRequestSender = null;
    }

    private void HandleOnInterstitialAdClosed(object sender, EventArgs eventArgs)
    {
        // The cooldown is measured from when the ad closed, not from when it was shown.
        _lastTimeSinceInterstitialShown = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Shows ad if it isn't being loaded else logs debugg
    /// </summary>
    public void ShowInterstitial(bool ignoreTimer)
    {
        // For example, with a 60 second delay and the last close at 100 s, calls before 160 s
        // return without showing anything.
        if (!ignoreTimer && Time.realtimeSinceStartup - _lastTimeSinceInterstitialShown < FirebaseRemoteSettings.InterstitialDelay) return;

        if (AdmobAdsManager.Instance.IsInterstitialReady())
        {
            AdmobAdsManager.Instance.ShowInterstitial();
        }
        else
        {
            Debug.LogFormat("Interstitial ad not ready yet.");
        }
    }

    /// <summary>
    /// Shows ad if it isn't being loaded else logs debugg
    /// </summary>
    public void ShowInterstitial(float interval)
    {
        // Same cooldown check, but the caller supplies the interval instead of the remote setting.
        if (Time.realtimeSinceStartup - _lastTimeSinceInterstitialShown < interval) return;

        if (AdmobAdsManager.Instance.IsInterstitialReady())
        {
            AdmobAdsManager.Instance.ShowInterstitial();
        }
        else
        {
            Debug.LogFormat("Interstitial ad not ready yet.");
        }
    }

    /// <summary>
    /// Shows rewarded interstitial ad if it isn't being loaded else logs debugg
    /// </summary>
    public void ShowRewardedInterstitial(object sender)
    {
        if (AdmobAdsManager.Instance.IsRewardedInterstitialReady())
        {
            // Stored before showing so the completion handler can hand it back to listeners.
            _rewardedAdRequestSender = sender;
            AdmobAdsManager.Instance.ShowRewardedInterstitial();
        }
        else
        {
            Debug.LogFormat("Rewarded interstitial ad not ready yet.");
        }
    }

    /// <summary>
    /// Loads banner ad
    /// </summary>
    public void LoadBanner(AdSize adSize, AdPosition adPosition)
    {
        AdmobAdsManager.Instance.LoadBanner(adSize, adPosition);
    }

    /// <summary>
    /// If ad is loaded, shows it
    /// </summary>
    public void ShowBanner()
    {
        AdmobAdsManager.Instance.ShowBanner();
    }

    /// <summary>
    /// Hides banner ad if it's showing
    /// </summary>
    public void HideBanner()
    {
        AdmobAdsManager.Instance.HideBanner();
    }
}
