using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingletonAttribute("Assets/Resources/Settings", false)]
public class OtherSettings : ResourceSingleton<OtherSettings>
{
	[Header("Privacy policy")]
	[SerializeField]
	private string _defaultPrivacyPolicyUrl;
	[SerializeField]
	private string _androidPrivacyPolicyUrl;
	[SerializeField]
	private string _iOSPrivacyPolicyUrl;

	[Header("About us")]
	[SerializeField]
	private string _defaultAboutUsUrl;
	[SerializeField]
	private string _androidAboutUsUrl;
	[SerializeField]
	private string _iOSAboutUsUrl;

	[Header("Rate us")]
	[SerializeField]
	private string _defaultRateUsUrl;
	[SerializeField]
	private string _androidRateUsUrl;
	[SerializeField]
	private string _iOSRateUsUrl;

	/// <summary>
	/// Every link getter returns the Android value when it is set and the default otherwise. The
	/// iOS fields are not read by any of these getters.
	/// </summary>
	public static string PrivacyPolicyUrl
	{
		get
		{
			if (!string.IsNullOrEmpty(Instance._androidPrivacyPolicyUrl))
			{
				return Instance._androidPrivacyPolicyUrl;
			}

			return Instance._defaultPrivacyPolicyUrl;
		}
	}

	public static string AboutUsUrl
	{
		get
		{
			if (!string.IsNullOrEmpty(Instance._androidAboutUsUrl))
			{
				return Instance._androidAboutUsUrl;
			}

			return Instance._defaultAboutUsUrl;
		}
	}

	public static string RateUsUrl
	{
		get
		{
			if (!string.IsNullOrEmpty(Instance._androidRateUsUrl))
			{
				return Instance._androidRateUsUrl;
			}

			return Instance._defaultRateUsUrl;
		}
	}
}
