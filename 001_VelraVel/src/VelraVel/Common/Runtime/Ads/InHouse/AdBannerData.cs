/*
 * Pairs a URL string with a Texture2D in a value type whose properties are set through its
 * constructor.
 */
using UnityEngine;

namespace VelraVel.Common.Runtime.Ads.InHouse
{
	public struct AdBannerData
	{
		public AdBannerData(string url, Texture2D texture2D)
		{
			Url = url;
			Texture2D = texture2D;
		}

		public string Url { get; private set; }
		public Texture2D Texture2D { get; private set; }
	}
}
