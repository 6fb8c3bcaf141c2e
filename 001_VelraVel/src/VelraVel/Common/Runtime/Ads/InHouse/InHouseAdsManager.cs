/*
 * Fetches promotion banners from a promotion server and keeps one downloaded banner per AdSize for
 * UI components to display. LoadAd starts LoadAdCoroutine, which requests the promotion list for
 * the game identifier and parses it through InHouseAdServerJsonResponseConverter. The coroutine
 * then picks the first promotion offering the requested size, downloads its texture and stores it
 * in _banners before raising OnAdLoadedEvent and the optional callback. Each failure raises
 * OnAdFailedToLoadEvent with a message. _adSizesBeingProcessed blocks a second concurrent request
 * for the same size, and Update requests the auto-load size again once _refreshRate seconds have
 * passed since the last success. LoadAd does nothing until Initialise has set the support flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Ads.InHouse;
using VelraVel.Common.Runtime.Utils;
using VelraVel.Common.Runtime.ExtensionMethods;
using FullSerializer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace VelraVel.Common.Runtime.Ads.InHouse
{
	[Singleton(new[] {SingletonAttribute.Type.ExistsInScene, SingletonAttribute.Type.LoadedFromResources}, false, HideFlags.None, false, false, "In House Ad Manager", false)]
	public class InHouseAdsManager : SingletonMonoBehaviour<InHouseAdsManager>
	{
		// The game identifier is appended to this base to form the promotion list request.
		private const string BaseUrl = "http://promotion.studio.example/";
		
		[SerializeField]
		private bool _autoLoad;

		[SerializeField]
		private AdSize _adSizeToAutoLoad;
		
		[SerializeField]
		private string _gameIdentifier;

		// Seconds between a successful load and the next automatic request for _adSizeToAutoLoad;
		// the Inspector clamps the value to 5–60.
		[SerializeField]
		[Range(5f, 60f)]
		private float _refreshRate = 30f;
		
		[Serializable]
		public class OnAdLoaded : UnityEvent<AdBannerData> {}
		[SerializeField]
		private OnAdLoaded _onAdLoaded = new OnAdLoaded();
		public OnAdLoaded OnAdLoadedEvent
		{
			get
			{
				return _onAdLoaded;
			}
		}
		
		[Serializable]
		public class OnAdFailedToLoad : UnityEvent<string> {}
		[SerializeField]
		private OnAdFailedToLoad _onAdFailedToLoad = new OnAdFailedToLoad();
		public OnAdFailedToLoad OnAdFailedToLoadEvent
		{
			get
			{
				return _onAdFailedToLoad;
			}
		}

		/// <summary>
		/// FullSerializer instance
		/// </summary>
		private static readonly fsSerializer FsSerializer = new fsSerializer();
		
		// Set only by Initialise; while it is false, LoadAd logs and returns, and IsAdReady
		// reports false.
		private bool _isInHouseAdSupported;
		// Sizes with a request in flight; LoadAdCoroutine adds the size at its start and removes
		// it on every exit path.
		private readonly HashSet<AdSize> _adSizesBeingProcessed = new HashSet<AdSize>();
		// Realtime of the last fully successful load; zero or below means no success yet, which
		// keeps Update from refreshing.
		private float _lastSuccessfulRequestTime;

		// Stays null until the first banner is stored; it holds one entry per size, replaced on
		// reload, and CleanUp clears and nulls it.
		private Dictionary<AdSize, AdBannerData> _banners;
		
		////////////////
		// Public API //
		////////////////
		
		public AdBannerData this[AdSize adSize]
		{
			get
			{
				// Throws when nothing has loaded yet or the size has no banner, so callers check
				// IsAdReady first.
				return _banners[adSize];
			}
		}

		public bool IsAdReady(AdSize adSize)
		{
			return _isInHouseAdSupported && _banners != null && _banners.ContainsKey(adSize);
		}

		public void LoadAd(AdSize adSize, Action<AdBannerData> callback = null)
		{
			if (!_isInHouseAdSupported)
			{
				Debug.LogFormat(this, "In house ad is not supported on {0}", Application.platform);
				return;
			}

			// One request per size at a time; a request for another size runs beside it.
			if (_adSizesBeingProcessed.Contains(adSize))
			{
				return;
			}
			
			StartCoroutine(LoadAdCoroutine(adSize, callback));
		}

		////////////////
		// Unity API //
		////////////////
		
		private void OnValidate()
		{
			// An identifier typed in the Inspector is kept; only an empty one is filled from the
			// bundle identifier.
			if (!string.IsNullOrEmpty(_gameIdentifier))
			{
				return;
			}
			
			if (!string.IsNullOrEmpty(Application.bundleIdentifier))
			{
				_gameIdentifier = Application.bundleIdentifier;
			}
		}
		
		// In the editor the flag is forced on and the identifier is always replaced by the bundle
		// identifier; on a device only iOS and Android are supported, and a non-null Inspector
		// identifier is kept.
		protected override void Initialise()
		{
			if (Application.isEditor)
			{
				_isInHouseAdSupported = true;
					
				// Set game identifier
				_gameIdentifier = Application.bundleIdentifier;
				
				Debug.LogFormat(this, "The game is playing in the editor.\n_isInHouseAdSupported initialised with: \"{0}\"\n_gameIdentifier initialised with: \"{1}\"", _isInHouseAdSupported, _gameIdentifier);

				// Auto load ad
				if (_isInHouseAdSupported && _autoLoad)
				{
					LoadAd(_adSizeToAutoLoad);
				}

				return;
			}
			
			// Reset
			_lastSuccessfulRequestTime = -1f;
			
			// Check in house ad support
			_isInHouseAdSupported = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
			
			// The -1 written above keeps Update idle on unsupported platforms and until the first
			// successful load.
			if (!_isInHouseAdSupported)
			{
				return;
			}
			
			// Set game identifier
			if (_gameIdentifier == null)
			{
				_gameIdentifier = Application.bundleIdentifier;
			}

			// Auto load ad
			if (_isInHouseAdSupported && _autoLoad)
			{
				LoadAd(_adSizeToAutoLoad);
			}
		}
		
		// Releases the stored banners and detaches every listener; after this, both event
		// properties return null.
		protected override void CleanUp()
		{
			if (_banners != null)
			{
				_banners.Clear();
				_banners = null;
			}
			
			if (_onAdLoaded != null)
			{
				_onAdLoaded.RemoveAllListeners();
				_onAdLoaded = null;
			}
			
			if (_onAdFailedToLoad != null)
			{
				_onAdFailedToLoad.RemoveAllListeners();
				_onAdFailedToLoad = null;
			}
		}

		// Runs when the component is added or reset, so a new component gets the bundle identifier
		// at once.
		private void Reset()
		{
			OnValidate();
		}

		private void Update()
		{
			if (_lastSuccessfulRequestTime <= 0)
			{
				return;
			}

			// Example: with _refreshRate at 30 and a success at 100 s, requests resume from 130 s;
			// realtimeSinceStartup ignores Time.timeScale.
			var dt = Time.realtimeSinceStartup - _lastSuccessfulRequestTime;
			if (dt < _refreshRate)
			{
				return;
			}
			
			// Only the auto-load size is refreshed, whichever size succeeded last; LoadAd returns
			// at once while that size is still loading, and a failed load leaves the timestamp
			// unchanged, so every later frame asks again.
			LoadAd(_adSizeToAutoLoad);
		}

		////////////////////
		// Private method //
		////////////////////
		
		private bool Deserialise(ref InHouseAdServerJsonResponse serverResponse, string requestText)
		{
			// Returns true only when FullSerializer reports no failure; warnings from the
			// converter still count as success.
			var success = false;
			
			// A body that is no JSON, or a promotion without its keys, counts as a failed deserialisation.
			try
			{
				success = !FsSerializer.TryDeserialize(fsJsonParser.Parse(requestText), ref serverResponse).Failed;
			}
			catch (Exception)
			{
				success = false;
			}
			
			return success;
		}
		
		private IEnumerator LoadAdCoroutine(AdSize adSize, Action<AdBannerData> callback = null)
		{
			// Marked before the first yield, so a LoadAd call in the same frame already sees the
			// size as busy.
			_adSizesBeingProcessed.Add(adSize);

			// Get the request
			using (var request = UnityWebRequest.Get(BaseUrl + _gameIdentifier))
			{
				// The using blocks dispose each request on every yield break as well as on normal
				// completion.
				yield return request.Send();
				
				// Check if there was an error during the process of getting the request
				if (request.error != null)
				{
					Debug.LogFormat(this, request.error);
					_onAdFailedToLoad.Invoke(request.error);
					_adSizesBeingProcessed.Remove(adSize);
					yield break;
				}
				
				Debug.LogFormat(this, "Server response: {0}", request.downloadHandler.text);
				
				// Deserialize server response
				InHouseAdServerJsonResponse serverResponse = null;
				var success = Deserialise(ref serverResponse, request.downloadHandler.text);

				// Check success
				if (serverResponse == null || !success)
				{
					Debug.LogFormat(this, "The server response could not be deserialize.");
					_onAdFailedToLoad.Invoke("The server response could not be deserialize.");
					_adSizesBeingProcessed.Remove(adSize);
					yield break;
				}

				// Check if there are any errors
				if (serverResponse.Error)
				{
					// The server's own error flag; the message can be null when the response had
					// no "message" key, because the converter only warns in that case.
					Debug.LogFormat(this, serverResponse.ErrorMessage);
					_onAdFailedToLoad.Invoke(serverResponse.ErrorMessage);
					_adSizesBeingProcessed.Remove(adSize);
					yield break;
				}

				// Check if there is inventory
				if (serverResponse.Promotions.Count == 0)
				{
					// Promotions is never null here: with Error false, the converter fails unless
					// it built the list.
					_onAdFailedToLoad.Invoke("No inventory.");
					_adSizesBeingProcessed.Remove(adSize);
					yield break;
				}
				
				// Loop through the list of promotion to find the first promotion which has the same ad size and has an inventory
				string targetUrl = null;
				string textureUrl = null;
				// The first promotion in server order that offers this size wins, and later ones
				// are ignored.
				foreach (var promotion in serverResponse.Promotions)
				{
					if (!promotion.Banners.ContainsKey(adSize))
					{
						continue;
					}

					textureUrl = promotion.Banners[adSize];
					targetUrl = promotion.Target;
					break;
				}

				// Check if any promotion was found
				if (textureUrl == null)
				{
					// No promotion offers this size, so the request ends without raising either
					// event and without updating the refresh timestamp.
					_adSizesBeingProcessed.Remove(adSize);
					yield break;
				}

				// Get the texture from the URL
				using (var textureRequest = UnityWebRequest.GetTexture(textureUrl))
				{
					yield return textureRequest.Send();
					
					if (textureRequest.error != null)
					{
						Debug.LogFormat(this, textureRequest.error);
						_onAdFailedToLoad.Invoke(textureRequest.error);
						_adSizesBeingProcessed.Remove(adSize);
						yield break;
					}

					// Create ad banner data info
					var banner = new AdBannerData(targetUrl, DownloadHandlerTexture.GetContent(textureRequest));

					// If the _banners is null then create a dictionary object
					// Otherwise, check if it already has sub-dictionary with ad size as key and then add/update the banner data based on it
					if (_banners == null)
					{
						// The first stored banner creates the dictionary with its entry in place.
						_banners = new Dictionary<AdSize, AdBannerData> {{adSize, banner}};
					}
					else if (_banners.ContainsKey(adSize))
					{
						// The replaced banner's texture is released.
						Destroy(_banners[adSize].Texture2D);
						_banners[adSize] = banner;
					}
					else
					{
						_banners.Add(adSize, banner);
					}
					
					// Invoke on ad loaded event
					_onAdLoaded.Invoke(_banners[adSize]);
					
					// Invoke the callback
					if (callback != null)
					{
						// Listeners of the loaded event run before this per-call callback; the
						// event fires for every size, so listeners must filter by size.
						callback(_banners[adSize]);
					}
				}
			}
			
			// Reached only after a banner is stored, since each early exit above skips it; only a
			// success restarts the refresh interval.
			_lastSuccessfulRequestTime = Time.realtimeSinceStartup;
			_adSizesBeingProcessed.Remove(adSize);
		}

		// FullSerializer uses the converter below instead of reflecting over these properties.
		[fsObject(Converter = typeof(InHouseAdServerJsonResponseConverter))]
		private class InHouseAdServerJsonResponse
		{
			public bool Error { get; set; }
			public string ErrorMessage { get; set; }
			public List<Promotion> Promotions { get; set; }
		}
		
		private class InHouseAdServerJsonResponseConverter : fsDirectConverter<InHouseAdServerJsonResponse>
		{
			public override Type ModelType
			{
				get
				{
					return typeof(InHouseAdServerJsonResponse);
				}
			}

			public override object CreateInstance(fsData data, Type storageType)
			{
				return new InHouseAdServerJsonResponse();
			}

			/// <summary>
			/// Writes no fields and reports success.
			/// </summary>
			protected override fsResult DoSerialize(InHouseAdServerJsonResponse model, Dictionary<string, fsData> serialized)
			{
				return fsResult.Success;
			}
			
			/// <summary>
			/// A missing "error" key only warns and leaves Error false, so parsing continues into
			/// promotions; when Error is true the promotions are not read. A missing "promotions"
			/// key is the only case this method reports as Fail.
			/// </summary>
			protected override fsResult DoDeserialize(Dictionary<string, fsData> data, ref InHouseAdServerJsonResponse model)
			{
				var result = fsResult.Success;
				
				// Check error
				if (data.ContainsKey("error"))
				{
					model.Error = data["error"].AsBool;
				}
				else
				{
					result = fsResult.Warn("The \"error\" key not found.");
				}
				
				// Check error message
				if (model.Error)
				{
					if (data.ContainsKey("message"))
					{
						model.ErrorMessage = data["message"].AsString;
					}
					else
					{
						result = fsResult.Warn("The \"message\" key not found.");
					}

					return result;
				}
				
				// Check promotions
				if (!data.ContainsKey("promotions"))
				{
					return fsResult.Fail("The \"promotions\" key not found.");
				}
				
				model.Promotions = new List<Promotion>();
				// Each promotion needs "target" and "banners". Each banner key becomes an AdSize
				// through GetValueFromDescription, and its value is kept as the texture URL; a
				// repeated size overwrites the earlier entry.
				foreach (var rawPromotion in data["promotions"].AsList)
				{
					var promotion = new Promotion
					{
						Banners = new Dictionary<AdSize, string>(),
						Target = rawPromotion.AsDictionary["target"].AsString,
					};
					
					var rawBanners = rawPromotion.AsDictionary["banners"];
					
					foreach (var banner in rawBanners.AsDictionary)
					{
						var adSizeKey = banner.Key.GetValueFromDescription<AdSize>();
						promotion.Banners[adSizeKey] = banner.Value.AsString;
					}
					
					model.Promotions.Add(promotion);
				}

				return result;
			}
		}

		// Target goes into AdBannerData together with the downloaded texture; Banners maps each
		// offered size to its texture URL.
		private class Promotion
		{
			public string Target { get; set; }
			public Dictionary<AdSize, string> Banners;
		}
	}
}
