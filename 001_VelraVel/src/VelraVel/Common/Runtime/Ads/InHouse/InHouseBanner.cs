/*
 * Shows the stored in-house banner for one AdSize on a RawImage and opens its URL when the Button
 * is clicked. OnEnable subscribes to the manager's loaded event, then either shows a banner that
 * is already stored or requests one. Setup applies a banner only when it is the one the manager
 * holds for this size. OnValidate wires the sibling components and sets the aspect ratio from the
 * size.
 */
using VelraVel.Common.Runtime.Ads.InHouse;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelraVel.Common.Runtime.Ads.InHouse
{
	[RequireComponent(typeof(RawImage), typeof(Button), typeof(AspectRatioFitter))]
	public class InHouseBanner : MonoBehaviour
	{
		[SerializeField]
		private AdSize _adSize;
		
		[SerializeField]
		private RawImage _rawImage;
		
		[SerializeField]
		private Button _button;

		[HideInInspector]
		[SerializeField]
		private AspectRatioFitter _aspectRatioFitter;
		
		private string _url;

		private void Reset()
		{
			OnValidate();
		}

		private void OnValidate()
		{
			if (_rawImage == null)
			{
				_rawImage = GetComponent<RawImage>();
			}
			
			if (_button == null)
			{
				_button = GetComponent<Button>();
			}
			
			_button.transition = Selectable.Transition.None;

			if (_aspectRatioFitter == null)
			{
				_aspectRatioFitter = GetComponent<AspectRatioFitter>();
			}
			
			// Width is height times the ratio: at 50 units high, 6.4 gives 320 wide and 1.2 gives
			// 60.
			_aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
			
			switch (_adSize)
			{
				case AdSize.MediumRectangle:
				{
					_aspectRatioFitter.aspectRatio = 1.2f;
					break;
				}
				case AdSize.LargeMobileBanner:
				{
					_aspectRatioFitter.aspectRatio = 3.2f;
					break;
				}
				case AdSize.MobileLeaderboard:
				{
					_aspectRatioFitter.aspectRatio = 6.4f;
					break;
				}
				default:
				{
					_aspectRatioFitter.aspectRatio = 1;
					break;
				}
			}
		}

		private void OnEnable()
		{
			// Subscribing first means that a load started below, or one already in flight, still
			// reaches Setup.
			InHouseAdsManager.Instance.OnAdLoadedEvent.AddListener(Setup);

			if (InHouseAdsManager.Instance.IsAdReady(_adSize))
			{
				Setup(InHouseAdsManager.Instance[_adSize]);
				return;
			}
			
			// Load if the ad has not been loaded before
			InHouseAdsManager.Instance.LoadAd(_adSize);
		}

		private void OnDisable()
		{
			if (InHouseAdsManager.Instance != null)
			{
				InHouseAdsManager.Instance.OnAdLoadedEvent.RemoveListener(Setup);
			}
			_button.onClick.RemoveListener(OpenUrl);
		}

		private void Setup(AdBannerData bannerData)
		{
			// The loaded event carries every size's ad: only the one stored for this size is shown.
			if (!InHouseAdsManager.Instance.IsAdReady(_adSize) || !InHouseAdsManager.Instance[_adSize].Equals(bannerData))
			{
				return;
			}

			_url = bannerData.Url;
			
			_rawImage.texture = bannerData.Texture2D;
			
			// Removing first keeps repeated Setup calls from stacking OpenUrl listeners.
			_button.onClick.RemoveListener(OpenUrl);
			_button.onClick.AddListener(OpenUrl);
		}

		private void OpenUrl()
		{
			Application.OpenURL(_url);
		}
	}
}
