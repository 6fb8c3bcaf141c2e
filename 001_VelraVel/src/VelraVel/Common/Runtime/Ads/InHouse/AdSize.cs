using System.ComponentModel;

namespace VelraVel.Common.Runtime.Ads.InHouse
{
	/// <summary>
	/// Banner sizes; each description is the size's key in the "banners" object of the ad server.
	/// </summary>
	public enum AdSize
	{
		[Description("300x250")]
		MediumRectangle,
		[Description("320x100")]
		LargeMobileBanner,
		[Description("320x50")]
		MobileLeaderboard
	}
}
