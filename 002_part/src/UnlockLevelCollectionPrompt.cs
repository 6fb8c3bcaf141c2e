/*
 * Offers, in a popup, the first configured unlock product whose id matches a level collection. The
 * chosen product is kept so acceptance can buy it, and both answers are logged as extra-currency
 * prompt results.
 */
using VelraVel.Common.Runtime.Gui;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class UnlockLevelCollectionPrompt : MonoBehaviour
{
	public string PopupResourcesPath
	{
		get { return _popupResourcesPath; }
		set { _popupResourcesPath = value; }
	}

	[SerializeField]
	private UnlockLevelCollectionProductData[] _products;
	/// <summary>
	/// Set only when a popup is shown and never cleared, so it holds the last offered product.
	/// </summary>
	private UnlockLevelCollectionProductData _selectedProduct;
	[SerializeField]
	private string _popupResourcesPath = "Default Popup";

	public void ShowPrompt(LevelCollection levelCollection)
	{
		if (levelCollection == null || string.IsNullOrEmpty(_popupResourcesPath))
		{
			return;
		}

		// If no product matches, no popup appears.
		foreach (var product in _products)
		{
			if (!product.LevelCollectionId.Equals(levelCollection.UniqueId))
			{
				continue;
			}

			_selectedProduct = product;
			PopupManager.GetPopupInstance(this, _popupResourcesPath, _selectedProduct.Name, _selectedProduct.Description, OnPopupAcceptSelected, OnPopupRejectSelected).Show();
			return;
		}
	}

	private void OnPopupRejectSelected()
	{
		StoreAnalytics.Instance.LogPurchaseExtraCurrencyPrompt(false);
	}

	private void OnPopupAcceptSelected()
	{
		StoreAnalytics.Instance.LogPurchaseExtraCurrencyPrompt(true);

		if (_selectedProduct == null)
		{
			return;
		}

		_selectedProduct.Purchase();
	}
}
