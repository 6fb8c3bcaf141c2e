/*
 * Settings asset holding the privacy policy, about us and rate us links. Each has a default, an
 * Android and an iOS value, and is read through static getters on the loaded instance.
 */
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
	/// Every link getter returns the value of the platform, iOS on iOS and Android elsewhere, when
	/// it is set and the default otherwise.
	/// </summary>
	public static string PrivacyPolicyUrl
	{
		get
		{
			// Every platform other than iOS, the editor included, reads the Android field.
			string platformUrl = Application.platform == RuntimePlatform.IPhonePlayer ? Instance._iOSPrivacyPolicyUrl : Instance._androidPrivacyPolicyUrl;
			// An empty string counts as unset, so it also falls back to the default.
			if (!string.IsNullOrEmpty(platformUrl))
			{
				return platformUrl;
			}

			// The default is returned unchecked, so it can itself be null or empty.
			return Instance._defaultPrivacyPolicyUrl;
		}
	}

	public static string AboutUsUrl
	{
		get
		{
			// Same selection and fallback as PrivacyPolicyUrl.
			string platformUrl = Application.platform == RuntimePlatform.IPhonePlayer ? Instance._iOSAboutUsUrl : Instance._androidAboutUsUrl;
			if (!string.IsNullOrEmpty(platformUrl))
			{
				return platformUrl;
			}

			return Instance._defaultAboutUsUrl;
		}
	}

	public static string RateUsUrl
	{
		get
		{
			// Same selection and fallback as PrivacyPolicyUrl.
			string platformUrl = Application.platform == RuntimePlatform.IPhonePlayer ? Instance._iOSRateUsUrl : Instance._androidRateUsUrl;
			if (!string.IsNullOrEmpty(platformUrl))
			{
				return platformUrl;
			}

			return Instance._defaultRateUsUrl;
		}
	}
}
