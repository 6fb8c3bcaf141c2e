/*
 * Exposes the Admob settings asset as a resource singleton and resolves each value for the running
 * platform. The serialized data is one shared block plus one block per platform. A platform block
 * can replace all the shared flags at once through its own copy of SharedSettings, while ad unit
 * ids always come from the platform block and test device ids always come from the shared block.
 * The manager reads these properties each time it creates or loads an ad, so the result depends on
 * the current platform.
 */
namespace VelraVel.Common.Runtime.Ads.Admob
{
    using System;

    using UnityEngine;

    using VelraVel.Common.Runtime.Attributes;
    using VelraVel.Common.Runtime.Utils;

    /// <summary>
    /// Holds the settings used to manage Admob advertisements.
    /// </summary>
    [ResourceSingleton("Assets/Resources/Settings", false)]
    public class AdmobAdsSettings : ResourceSingleton<AdmobAdsSettings>
    {
        #region Fields

        /// <summary>
        /// Supplies the defaults for every platform whose block leaves OverrideSharedSettings off,
        /// and is also the only source of DeviceIds.
        /// </summary>
        [SerializeField]
        private SharedSettings _sharedSettings;

        /// <summary>
        /// Used on every platform other than iOS, including the Unity editor, because
        /// Application.platform there is not IPhonePlayer.
        /// </summary>
        [SerializeField]
        private PlatformSettings _androidSettings;

        [SerializeField]
        private PlatformSettings _iOSSettings;

        #endregion Fields

        #region Properties

        /// <summary>
        /// The block of the platform the game runs on: _iOSSettings on iOS, _androidSettings
        /// elsewhere.
        /// </summary>
        private PlatformSettings PlatformBlock { get { return Application.platform == RuntimePlatform.IPhonePlayer ? _iOSSettings : _androidSettings; } }

        /// <summary>
        /// Each shared value comes from the override block of the platform's settings when its
        /// OverrideSharedSettings is true, and from _sharedSettings otherwise.
        /// </summary>
        public bool IsTestMode { get { return PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.IsTestMode : _sharedSettings.IsTestMode; } }
        /// <summary>
        /// Gated by ShowBanner. For example, ShowBanner false with the chosen block's
        /// LoadBannerOnGameStart true yields false, so nothing is loaded at start for a
        /// switched-off format.
        /// </summary>
        public bool LoadBannerOnGameStart { get { return ShowBanner && (PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.LoadBannerOnGameStart : _sharedSettings.LoadBannerOnGameStart); } }
        /// <summary>
        /// Example on Android with the override on: if the override block has ShowInterstitial true
        /// and LoadInterstitialOnGameStart false, the result is false whatever _sharedSettings
        /// holds.
        /// </summary>
        public bool LoadInterstitialOnGameStart { get { return ShowInterstitial && (PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.LoadInterstitialOnGameStart : _sharedSettings.LoadInterstitialOnGameStart); } }
        public bool LoadRewardedInterstitialOnGameStart { get { return ShowRewardedInterstitial && (PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.LoadRewardedInterstitialOnGameStart : _sharedSettings.LoadRewardedInterstitialOnGameStart); } }
        public bool ShowBanner { get { return PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.ShowBanner : _sharedSettings.ShowBanner; } }
        public bool ShowInterstitial { get { return PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.ShowInterstitial : _sharedSettings.ShowInterstitial; } }
        public bool ShowRewardedInterstitial { get { return PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.ShowRewardedInterstitial : _sharedSettings.ShowRewardedInterstitial; } }
        /// <summary>
        /// Resolved like the other shared values. New SharedSettings objects start this value at
        /// 10.
        /// </summary>
        public float InterstitialDelay { get { return PlatformBlock.OverrideSharedSettings ? PlatformBlock.OverriddenSharedSettings.InterstitialDelay : _sharedSettings.InterstitialDelay; } } 
        /// <summary>
        /// Ids bypass the override choice and always come from the platform's block.
        /// </summary>
        public string BannerId { get { return PlatformBlock.BannerId; } }
        public string InterstitialId { get { return PlatformBlock.InterstitialId; } }
        public string RewardedInterstitialId { get { return PlatformBlock.RewardedInterstitialId; } }
        /// <summary>
        /// Test device ids always come from the shared block.
        /// </summary>
        public string[] DeviceIds { get { return _sharedSettings.DeviceIds; } }

        #endregion Properties

        #region Classes

        /// <summary>
        /// One block per platform. When _overrideSharedSettings is true, the whole
        /// _overriddenSharedSettings block replaces the shared one rather than being merged with it
        /// field by field.
        /// </summary>
        [Serializable]
        public class PlatformSettings
        {
            #region Fields

            [SerializeField]
            private bool _overrideSharedSettings;

            /// <summary>
            /// Ignored unless _overrideSharedSettings is true. Its DeviceIds is never read, because
            /// the outer DeviceIds always uses the shared block.
            /// </summary>
            [SerializeField]
            private SharedSettings _overriddenSharedSettings;

            [SerializeField]
            private string _bannerId;

            [SerializeField]
            private string _interstitialId;

            [SerializeField]
            private string _rewardedInterstitialId;

            #endregion Fields

            #region Properties

            public bool OverrideSharedSettings { get { return _overrideSharedSettings; } }
            public string BannerId { get { return _bannerId; } }
            public string InterstitialId { get { return _interstitialId; } }
            public string RewardedInterstitialId { get { return _rewardedInterstitialId; } }
            public SharedSettings OverriddenSharedSettings { get { return _overriddenSharedSettings; } }

            #endregion Properties
        }

        /// <summary>
        /// Holds the group of flags that is supplied in full either by the shared block or by a
        /// platform's override.
        /// </summary>
        [Serializable]
        public class SharedSettings
        {
            #region Fields

            [SerializeField]
            private bool _isTestMode;

            /// <summary>
            /// Read only in test mode, where the manager adds each entry as a test device to every
            /// ad request.
            /// </summary>
            [SerializeField]
            private string[] _deviceIds;

            [SerializeField]
            private bool _loadBannerOnGameStart;

            [SerializeField]
            private bool _loadInterstitialOnGameStart;

            [SerializeField]
            private bool _loadRewardedInterstitialOnGameStart;

            [SerializeField]
            private bool _showBanner;

            [SerializeField]
            private bool _showInterstitial;

            [SerializeField]
            private bool _showRewardedInterstitial;

            /// <summary>
            /// Starting value for newly created blocks, which serialized data replaces.
            /// </summary>
            [SerializeField]
            private float _interstitialDelay = 10f;

            #endregion Fields

            #region Properties

            public bool IsTestMode { get { return _isTestMode; } }
            public string[] DeviceIds { get { return _deviceIds; } }
            public bool LoadBannerOnGameStart { get { return _loadBannerOnGameStart; } }
            public bool LoadInterstitialOnGameStart { get { return _loadInterstitialOnGameStart; } }
            public bool LoadRewardedInterstitialOnGameStart { get { return _loadRewardedInterstitialOnGameStart; } }
            public bool ShowBanner { get { return _showBanner; } }
            public bool ShowInterstitial { get { return _showInterstitial; } }
            public bool ShowRewardedInterstitial { get { return _showRewardedInterstitial; } }
            public float InterstitialDelay { get { return _interstitialDelay; } }

            #endregion Properties
        }

        #endregion Classes
    }
}
