using System;
using System.Collections.Generic;
using VelraVel.Common.Runtime.ExtensionMethods;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Debug = UnityEngine.Debug;

/// <summary>
/// Unity IAP wrapper. It keeps one callback per product id, which ProcessPurchase or
/// OnPurchaseFailed answers.
/// </summary>
public class InAppPurchaseManager : SingletonMonoBehaviour<InAppPurchaseManager>, IStoreListener
{
	public event Action OnStoreInitialized;
	public bool Initialized
	{
		get { return _isStoreInitialized; }
	}

	private bool _isStoreInitialized;
	private InAppPurchaseSettings _settings;
	private IStoreController _storeController;
	private IExtensionProvider _storeExtensionProvider;
	private Dictionary<string, Action<bool, string>> _callbacks;

	private void Start()
	{
		// Placed in the main menu, the store initialises with the scene rather than at the first purchase.
		GetInstance();
	}

	protected override void Initialise()
	{
		_settings = InAppPurchaseSettings.Instance;
		_callbacks = new Dictionary<string, Action<bool, string>>();

		// Each settings entry is registered under its key, with its Apple and Google ids and one
		// product type for both stores.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance(), new IPurchasingModule[0]);

		foreach (var productId in _settings.ProductInformations.Keys)
		{
			var productInformation = _settings.ProductInformations[productId];
			builder.AddProduct(productId, productInformation.ProductType, new IDs
			{
				{productInformation.AppleProductId, AppleAppStore.Name},
				{productInformation.AndroidProductId, GooglePlay.Name}
			});
		}

		// Initialization is asynchronous. Purchases requested before OnInitialized are answered
		// with failure at once.
		UnityPurchasing.Initialize(this, builder);
	}

	public void PurchaseProduct(string productId, Action<bool, string> callback)
	{
		if (!_isStoreInitialized)
		{
			callback(false, "Store manager not initialized");
			return;
		}

		try
		{
			// If Purchasing has been initialized ...
			var product = _storeController.products.WithID(productId);

			// If the look up found a product for this device's store and that product is ready to be sold ... 
			if (product != null && product.availableToPurchase)
			{
				Debug.LogFormat(this, "Purchasing product asynchronously: '<b>{0}</b>'", product.definition.id);
				// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
				_storeController.InitiatePurchase(product);

				// A new request for the same id replaces the stored callback. Entries are never
				// removed, so a later result for that id, such as a restored purchase, reaches the
				// last stored callback.
				if (_callbacks.ContainsKey(productId))
				{
					_callbacks[productId] = callback;
				}
				else
				{
					_callbacks.Add(productId, callback);
				}
			}
			else
			{
				callback(false, "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		// Otherwise ...
		catch (Exception err)
		{
			callback(false, "BuyProductID: FAIL. Exception during purchase. " + err);
		}
	}

	#region Interface Implementation

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		_isStoreInitialized = true;
		if (OnStoreInitialized != null)
		{
			OnStoreInitialized();
		}
		// Restore runs only after the extension provider is stored, since it fetches the Apple
		// extension from it.
		_storeController = controller;
		_storeExtensionProvider = extensions;
		RestorePurchases();
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		// No-op
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		var productId = args.purchasedProduct.definition.id;

		// Unknown ids, and ids with no callback this session, stay Pending. The transaction then
		// stays open in the store instead of being finished without a reward.
		if (!_settings.ProductInformations.ContainsKey(productId))
		{
			return PurchaseProcessingResult.Pending;
		}

		if (!_callbacks.ContainsKey(productId))
		{
			return PurchaseProcessingResult.Pending;
		}

		Debug.LogFormat(this, "ProcessPurchase: PASS. Product: '<b>{0}</b>'", productId);

		var callback = _callbacks[productId];
		callback(true, string.Empty);

		// Complete tells the store the product was delivered. The callback has already run by
		// then.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product transaction, PurchaseFailureReason failureReason)
	{
		var productId = transaction.definition.id;

		if (!_settings.ProductInformations.ContainsKey(productId))
		{
			return;
		}

		// Failures for ids without a callback are dropped.
		if (!_callbacks.ContainsKey(productId))
		{
			return;
		}

		var callback = _callbacks[productId];
		callback(false, "Purchase failed " + failureReason.GetDescription());
	}

	#endregion
	#region Common Functions

	private void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!_isStoreInitialized)
		{
			return;
		}

		// If we are running on an Apple device ... 
		if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.OSXPlayer)
		{
			return;
		}

		// Fetch the Apple store-specific subsystem.
		var apple = _storeExtensionProvider.GetExtension<IAppleExtensions>();
		// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
		// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
		apple.RestoreTransactions(result => Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore."));
	}

	#endregion
}
