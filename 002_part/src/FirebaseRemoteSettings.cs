using System.Collections.Generic;
using Firebase.RemoteConfig;
using VelraVel.Ads.Admob.Runtime;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// Ad settings that can be changed remotely through Firebase Remote Config. The in-code defaults
/// (in-house ads off, the interstitial delay of AdmobAdsSettings) hold until a fetch is activated.
/// </summary>
public static class FirebaseRemoteSettings
{
    private const string EnableInHouseAdsKey = "enable_in_house_ads";
    private const string InterstitialDelayKey = "interstitial_delay";

    public static bool EnableInHouseAds => FirebaseRemoteConfig.GetValue(EnableInHouseAdsKey).BooleanValue;

    /// <summary>
    /// Seconds to wait after an interstitial closes before showing the next.
    /// </summary>
    public static float InterstitialDelay => (float)FirebaseRemoteConfig.GetValue(InterstitialDelayKey).DoubleValue;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialise()
    {
        FirebaseRemoteConfig.SetDefaults(new Dictionary<string, object>
        {
            {EnableInHouseAdsKey, false},
            {InterstitialDelayKey, AdmobAdsSettings.Instance.InterstitialDelay}
        });

        // The fetched values are activated on the main thread once the fetch is done.
        var fetch = FirebaseRemoteConfig.FetchAsync();
        Run.Coroutine(new WaitUntil(() => fetch.IsCompleted), () =>
        {
            if (!fetch.IsFaulted && !fetch.IsCanceled)
            {
                FirebaseRemoteConfig.ActivateFetched();
            }
        }, null);
    }
}
