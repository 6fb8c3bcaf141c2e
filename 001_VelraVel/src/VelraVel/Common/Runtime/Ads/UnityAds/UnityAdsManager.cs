/*
 * Stub singleton that reports Unity Ads as unsupported. Its OnAdClosed accessors only write a log
 * line, so handlers are never stored and never called.
 */
using System;
using UnityEngine;

namespace VelraVel.Common.Runtime.Ads.UnityAds
{
    /// <summary>
    /// Placeholder for UnityAds, which is currently not supported
    /// Be aware: the event OnAdClosed will never be called!
    /// </summary>
    public sealed class UnityAdsManager
    {
        private static readonly UnityAdsManager _instance;

        private UnityAdsManager()
        {
            
        }

        /// <summary>
        /// The static constructor runs before the first access to Instance, so Instance is never
        /// null.
        /// </summary>
        static UnityAdsManager()
        {
	        _instance = new UnityAdsManager();
        }

        public static UnityAdsManager Instance
        {
            get
            {
                return _instance;
            }
        }

        public bool IsUnityAdSupported
        {
            get
            {
                return false;
            }
        }

		public event EventHandler<UnityAdsClosedEventArgs> OnAdClosed
		{
			add 
			{
				Debug.LogFormat("Delegate will not be added because it will never be called.");
			}
			remove
			{
				Debug.LogFormat("Delegate will not be removed because it was not added.");
			}
		}
        
        private event EventHandler<UnityAdsClosedEventArgs> _onAdClosed;        
    }
}
