/*
 * Carries whether a closed ad was skipped, plus a message; the one-argument constructor sets the
 * message to an empty string.
 */
using System;

namespace VelraVel.Common.Runtime.Ads.UnityAds
{
	public class UnityAdsClosedEventArgs : EventArgs
	{
		public UnityAdsClosedEventArgs(bool wasAdSkipped) : this(wasAdSkipped, string.Empty){}
		
		public UnityAdsClosedEventArgs(bool wasAdSkipped, string message)
		{
			WasAdSkipped = wasAdSkipped;
			Message = message;
		}
		
        public bool WasAdSkipped { get; private set; }
        
        public string Message { get; private set; }
	}
}
