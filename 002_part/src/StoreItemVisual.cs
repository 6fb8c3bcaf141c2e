/*
 * Binds a UI item to a product. It fills whichever of the name, description and icon fields are
 * enabled, wires the button to buy the product, and forwards the product's consumed event to an
 * inspector UnityEvent.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class StoreItemVisual : MonoBehaviour
{
	public UnityEvent OnProductConsumed
	{
		get { return _onProductConsumed; }
	}

	[SerializeField]
	private bool _useProductName;

	[SerializeField]
	private TextField _nameField;

	[SerializeField]
	private bool _useProductDescription;

	[SerializeField]
	private TextField _descriptionField;

	[SerializeField]
	private bool _useProductIcon;

	[SerializeField]
	private Image _iconImage;

	[SerializeField]
	private Button _purchaseButton;

	[SerializeField]
	private BaseProductData _storeProduct;

	[SerializeField]
	private UnityEvent _onProductConsumed;

	private BaseProductData _currentProduct;

	private void Start()
	{
		if (_storeProduct != null)
		{
			SetProduct(_storeProduct);
		}
	}

	public void SetProduct(BaseProductData product)
	{
		// Passing the same product again or null changes nothing and keeps the current
		// subscription.
		if (product == _currentProduct || product == null)
		{
			return;
		}

		if (_currentProduct != null)
		{
			// Unsubscribes from the previous product so its purchases no longer fire this item's
			// event.
			_currentProduct.OnProductConsumed -= OnProductConsumedEvent;
		}

		_currentProduct = product;

		if (_nameField != null && _useProductName)
		{
			_nameField.text = _currentProduct.Name;
		}

		if (_descriptionField != null && _useProductDescription)
		{
			_descriptionField.text = _currentProduct.Description;
		}

		if (_iconImage != null && _useProductIcon)
		{
			_iconImage.sprite = _currentProduct.Icon;
		}

		if (_purchaseButton != null)
		{
			// Removing before adding keeps a single PurchaseProduct listener across repeated
			// calls.
			_purchaseButton.onClick.RemoveListener(PurchaseProduct);
			_purchaseButton.onClick.AddListener(PurchaseProduct);
		}

		_currentProduct.OnProductConsumed += OnProductConsumedEvent;
	}

	public void PurchaseProduct()
	{
		if (_currentProduct == null)
		{
			return;
		}

		_currentProduct.Purchase();
	}

	/// <summary>
	/// The argument is not needed because the subscription is always to the current product.
	/// </summary>
	private void OnProductConsumedEvent(BaseProductData product)
	{
		_onProductConsumed.Invoke();
	}
}
