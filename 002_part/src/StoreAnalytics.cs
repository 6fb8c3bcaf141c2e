/*
 * Groups purchase attempts into per-product sequences that send Analytics custom events. A
 * sequence is logged and removed when a cost result arrives, a currency payment succeeds, an
 * extra-currency prompt is rejected, a third attempt starts, or the active scene changes.
 * Sequences match by product reference or by name, and cost results match by the product's cost
 * object.
 */
using System.Collections.Generic;
using VelraVel.Common.Runtime.Utils;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;

public class StoreAnalytics : SingletonMonoBehaviour<StoreAnalytics>
{
	private CurrencyManager _currencyManager;
	/// <summary>
	/// Open sequences in creation order; each lookup below takes the first match.
	/// </summary>
	private List<PurchaseSequence> _purchaseSequences;

	protected override void Initialise()
	{
		_currencyManager = CurrencyManager.Instance;
		_purchaseSequences = new List<PurchaseSequence>();

		SceneManager.activeSceneChanged += OnActiveSceneChanged;
	}

	/// <summary>
	/// Changing scene closes every open sequence, so no attempt spans scenes.
	/// </summary>
	private void OnActiveSceneChanged(Scene scene, Scene newScene)
	{
		foreach (var sequence in _purchaseSequences)
		{
			sequence.LogSequence();
		}
		_purchaseSequences.Clear();
	}

	public void LogNewPurchase(BaseProductData product)
	{
		var balance = _currencyManager.Currency;

		// Walks backwards so RemoveAt leaves earlier indices valid. A second attempt bumps the
		// existing count to 2 and returns. A third makes SetNewAttempt return false, so the
		// sequence is logged with 3 attempts and dropped, and a fresh one starts at 1.
		for (var i = _purchaseSequences.Count - 1; i >= 0; i--)
		{
			var purchaseSequence = _purchaseSequences[i];

			if (purchaseSequence.Product == product)
			{
				if (purchaseSequence.SetNewAttempt(balance))
				{
					return;
				}

				purchaseSequence.LogSequence();
				_purchaseSequences.RemoveAt(i);
			}
		}

		var activeScene = SceneManager.GetActiveScene().name;

		var newSequence = new PurchaseSequence(product, balance, activeScene);
		_purchaseSequences.Add(newSequence);
	}

	/// <summary>
	/// Same as the product overload but matched by name; sequences made this way have a null
	/// Product.
	/// </summary>
	public void LogNewPurchase(string productName)
	{
		var balance = _currencyManager.Currency;

		for (var i = _purchaseSequences.Count - 1; i >= 0; i--)
		{
			var purchaseSequence = _purchaseSequences[i];

			if (purchaseSequence.ProductName == productName)
			{
				if (purchaseSequence.SetNewAttempt(balance))
				{
					return;
				}

				purchaseSequence.LogSequence();
				_purchaseSequences.RemoveAt(i);
			}
		}

		var activeScene = SceneManager.GetActiveScene().name;

		var newSequence = new PurchaseSequence(productName, balance, activeScene);
		_purchaseSequences.Add(newSequence);
	}

	public void LogPurchaseCostResult(BaseCostData costData, string costType, bool success, string errorDescription = null)
	{
		PurchaseSequence sequence = null;

		// Name-only sequences have no product, so they never match a cost.
		foreach (var currentSequence in _purchaseSequences)
		{
			if (currentSequence.Product == null || currentSequence.Product.Cost != costData)
			{
				continue;
			}

			sequence = currentSequence;
			break;
		}

		if (sequence == null)
		{
			return;
		}

		// Any cost result, success or failure, ends the sequence.
		sequence.AddCostData(costType, success, errorDescription);
		sequence.LogSequence();
		_purchaseSequences.Remove(sequence);
	}

	public void LogPurchaseCurrencyCostResult(BaseCostData costData, float productCost, bool success)
	{
		PurchaseSequence sequence = null;

		// Iterates a copy because other products' currency sequences are removed inside the loop.
		// Only those before the match are visited, since the loop stops there.
		foreach (var currentSequence in new List<PurchaseSequence>(_purchaseSequences))
		{
			var isOtherProduct = currentSequence.Product == null || currentSequence.Product.Cost != costData;

			// An open currency attempt of another product is logged; this product's own goes on.
			if (currentSequence.IsCurrencyBased && isOtherProduct)
			{
				currentSequence.LogSequence();
				_purchaseSequences.Remove(currentSequence);
			}

			if (isOtherProduct)
			{
				continue;
			}

			sequence = currentSequence;
			break;
		}

		if (sequence == null)
		{
			return;
		}

		sequence.AddCurrencyCostData(productCost, success);
		// A failed payment leaves the sequence open, now currency based, so a following
		// extra-currency prompt result can find it.
		if (success)
		{
			sequence.LogSequence();
			_purchaseSequences.Remove(sequence);
		}
	}

	public void LogPurchaseCurrencyCostResult(string productName, float productCost, bool success)
	{
		PurchaseSequence sequence = null;

		// Name-matched twin of the method above; here a sequence with a null product can match.
		foreach (var currentSequence in new List<PurchaseSequence>(_purchaseSequences))
		{
			// An open currency attempt of another product is logged; this product's own goes on.
			if (currentSequence.IsCurrencyBased && currentSequence.ProductName != productName)
			{
				currentSequence.LogSequence();
				_purchaseSequences.Remove(currentSequence);
			}

			if (currentSequence.ProductName != productName)
			{
				continue;
			}

			sequence = currentSequence;
			break;
		}

		if (sequence == null)
		{
			return;
		}

		sequence.AddCurrencyCostData(productCost, success);
		if (success)
		{
			sequence.LogSequence();
			_purchaseSequences.Remove(sequence);
		}
	}

	public void LogPurchaseExtraCurrencyPrompt(bool success)
	{
		PurchaseSequence sequence = null;

		// Takes the first currency-based sequence, whatever its product.
		foreach (var currentSequence in _purchaseSequences)
		{
			if (!currentSequence.IsCurrencyBased)
			{
				continue;
			}

			sequence = currentSequence;
			break;
		}

		if (sequence == null)
		{
			return;
		}

		sequence.AddPromptResults(success);
		// Accepting keeps the sequence open for the purchase that follows; rejecting logs it with
		// its last failed result.
		if (!success)
		{
			sequence.LogSequence();
			_purchaseSequences.Remove(sequence);
		}
	}

	/// <summary>
	/// One product's open purchase attempt. Its logged event joins the result, attempt count and
	/// product name, for example failed_purchase_2_&lt;name&gt;.
	/// </summary>
	private class PurchaseSequence
	{
		public bool IsCurrencyBased
		{
			get { return _isCurrencyBased; }
		}

		public string ProductName
		{
			get { return _productName; }
		}

		public BaseProductData Product
		{
			get { return _productData; }
		}

		private bool _success;
		private bool _isCurrencyBased;
		private float _currencyAmount;
		private string _productName;
		private BaseProductData _productData;
		/// <summary>
		/// Starts at 1 so the attempt that creates the sequence is counted.
		/// </summary>
		private int _attempts = 1;

		public PurchaseSequence(BaseProductData productData, float currencyAmount, string scene)
		{
			Analytics.CustomEvent("attempting_purchase_" + productData.name);
			_productData = productData;
			_productName = productData.name;
			_currencyAmount = currencyAmount;
		}

		public PurchaseSequence(string productName, float currencyAmount, string scene)
		{
			Analytics.CustomEvent("attempting_purchase_" + productName);
			_productName = productName;
			_currencyAmount = currencyAmount;
		}

		public void AddCostData(string costType, bool success, string errorDescription = null)
		{
			_success = success;
		}

		public void AddCurrencyCostData(float productCost, bool success)
		{
			_isCurrencyBased = true;
			_success = success;
		}

		/// <summary>
		/// Returns true while the count is at most 2; the third call returns false so the caller
		/// closes this sequence.
		/// </summary>
		public bool SetNewAttempt(float currencyAmount)
		{
			_attempts++;
			
			if (_attempts > 2)
			{
				return false;
			}

			return true;
		}

		public void AddPromptResults(bool success)
		{
			Analytics.CustomEvent((success ? "successfull" : "rejected") + "_currency_promt_" + _productName);
		}

		public void LogSequence()
		{
			Analytics.CustomEvent((_success ? "successfull" : "failed") + "_purchase_" + _attempts + "_" + _productName);
		}
	}
}
