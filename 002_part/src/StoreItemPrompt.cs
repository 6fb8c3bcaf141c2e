/*
 * Shows a popup with a product's name and description. Accepting logs the prompt as accepted and
 * buys the product; rejecting logs it as rejected.
 */
using VelraVel.Common.Runtime.Gui;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class StoreItemPrompt : MonoBehaviour
{
	public BaseProductData Product
	{
		get { return _product; }
		set { _product = value; }
	}

	public string PopupResourcesPath
	{
		get { return _popupResourcesPath; }
		set { _popupResourcesPath = value; }
	}

	[SerializeField]
	private BaseProductData _product;
	[SerializeField]
	private string _popupResourcesPath = "Default Popup";

	public void ShowPrompt()
	{
		if (_product == null || string.IsNullOrEmpty(_popupResourcesPath))
		{
			return;
		}

		PopupManager.GetPopupInstance(this, _popupResourcesPath, _product.Name, _product.Description, OnPopupAcceptSelected, OnPopupRejectSelected).Show();
	}

	private void OnPopupRejectSelected()
	{
		StoreAnalytics.Instance.LogPurchaseExtraCurrencyPrompt(false);
	}

	private void OnPopupAcceptSelected()
	{
		// The result is logged before the null check, so it is recorded even when the product was
		// cleared after the popup opened.
		StoreAnalytics.Instance.LogPurchaseExtraCurrencyPrompt(true);

		if (_product == null)
		{
			return;
		}

		_product.Purchase();
	}
}
