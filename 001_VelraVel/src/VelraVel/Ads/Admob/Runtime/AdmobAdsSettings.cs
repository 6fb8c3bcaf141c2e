/*
 * Holds the ad configuration as a resource-backed singleton made of one shared block plus an
 * Android block and an iOS block. Each behaviour getter picks the block for the running platform,
 * then reads that block's own overriding settings when its override flag is on, and the top-level
 * shared block otherwise. Ad unit ids come only from the platform block, and DeviceIds only from
 * the top-level shared block, even when a platform overrides. AdmobAdsManager reads these getters
 * through ResourceSingleton<AdmobAdsSettings>.Instance.
 */
using System;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

namespace VelraVel.Ads.Admob.Runtime
{
    [ResourceSingleton("Assets/Resources/Settings", false)]
    public class AdmobAdsSettings : ResourceSingleton<AdmobAdsSettings>
    {
        /// <summary>
        /// Used whenever the chosen platform block's override flag is off. It is also the only
        /// source of DeviceIds.
        /// </summary>
        [SerializeField] private SharedSettings _sharedSettings;
        
        /// <summary>
        /// In the Editor, Application.platform reports an editor value rather than IPhonePlayer, so
        /// the Android block applies there as well.
        /// </summary>
        [SerializeField] private PlatformSettings _androidSettings;
        [SerializeField] private PlatformSettings _iOSSettings;
        
        /// <summary>
        /// The block of the platform the game runs on: _iOSSettings on iOS, _androidSettings
        /// elsewhere.
        /// </summary>
        private PlatformSettings PlatformBlock => Application.platform == RuntimePlatform.IPhonePlayer ? _iOSSettings : _androidSettings;

        // Getters
        public bool IsTestMode => PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.IsTestMode : _sharedSettings.IsTestMode;
        public bool LoadBannerOnGameStart => ShowBanner && PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.LoadBannerOnGameStart : _sharedSettings.LoadBannerOnGameStart;
        public bool LoadInterstitialOnGameStart => ShowInterstitial && PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.LoadInterstitialOnGameStart : _sharedSettings.LoadInterstitialOnGameStart;
        public bool LoadRewardedInterstitialOnGameStart => ShowRewardedInterstitial && PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.LoadRewardedInterstitialOnGameStart : _sharedSettings.LoadRewardedInterstitialOnGameStart;
        /// <summary>
        /// Example: on iOS with _overrideSharedSettings true, this reads _iOSSettings' overriding
        /// block. On Android with the flag false, it reads _sharedSettings.
        /// </summary>
        public bool ShowBanner => PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.ShowBanner : _sharedSettings.ShowBanner;
        public bool ShowInterstitial => PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.ShowInterstitial : _sharedSettings.ShowInterstitial;
        public bool ShowRewardedInterstitial => PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.ShowRewardedInterstitial : _sharedSettings.ShowRewardedInterstitial;
        /// <summary>
        /// Follows the same override rule as the getters above.
        /// </summary>
        public float InterstitialDelay => PlatformBlock.OverrideSharedSettings ? 
            PlatformBlock.OverriddenSharedSettings.InterstitialDelay : _sharedSettings.InterstitialDelay;

        /// <summary>
        /// Ids never consult the override flag; they are kept per platform only.
        /// </summary>
        public string BannerId => PlatformBlock.BannerId;
        public string InterstitialId => PlatformBlock.InterstitialId;
        public string RewardedInterstitialId => PlatformBlock.RewardedInterstitialId;
        /// <summary>
        /// Ignores both the platform block and its overriding block, so device ids entered in an
        /// overriding block have no effect here.
        /// </summary>
        public string[] DeviceIds => _sharedSettings.DeviceIds;
        
        [Serializable]
        public class PlatformSettings
        {
            /// <summary>
            /// A single switch for the whole block, so a platform cannot override just one setting.
            /// Turning it on means every value in _overriddenSharedSettings has to be filled in.
            /// </summary>
            [SerializeField] private bool _overrideSharedSettings;
            [SerializeField] private SharedSettings _overriddenSharedSettings;
            [SerializeField] private string _bannerId;
            [SerializeField] private string _interstitialId;
            [SerializeField] private string _rewardedInterstitialId;

            // Getters
            public bool OverrideSharedSettings => _overrideSharedSettings;
            public string BannerId => _bannerId;
            public string InterstitialId => _interstitialId;
            public string RewardedInterstitialId => _rewardedInterstitialId;

            public SharedSettings OverriddenSharedSettings => _overriddenSharedSettings;
        }
        
        [Serializable]
        public class SharedSettings
        {
            [SerializeField] private bool _isTestMode;
            [SerializeField] private string[] _deviceIds;
            [SerializeField] private bool _loadBannerOnGameStart;
            [SerializeField] private bool _loadInterstitialOnGameStart;
            [SerializeField] private bool _loadRewardedInterstitialOnGameStart;
            [SerializeField] private bool _showBanner;
            [SerializeField] private bool _showInterstitial;
            [SerializeField] private bool _showRewardedInterstitial;
            /// <summary>
            /// 30 is only the default for a newly created block; once a value is serialised, that
            /// value replaces it.
            /// </summary>
            [SerializeField] private float _interstitialDelay = 30f;

            // Getters
            public bool IsTestMode => _isTestMode;
            public bool LoadBannerOnGameStart => _loadBannerOnGameStart;
            public bool LoadInterstitialOnGameStart => _loadInterstitialOnGameStart;
            public bool LoadRewardedInterstitialOnGameStart => _loadRewardedInterstitialOnGameStart;
            public bool ShowBanner => _showBanner;
            public bool ShowInterstitial => _showInterstitial;
            public bool ShowRewardedInterstitial => _showRewardedInterstitial;
            public float InterstitialDelay => _interstitialDelay;
            public string[] DeviceIds => _deviceIds;
        }
    }
}
