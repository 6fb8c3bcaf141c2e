/*
 * Purchasable products hold display data and a cost. Purchase logs the attempt with StoreAnalytics
 * and passes a result callback to the cost. On success the subclass's Consume runs and then the
 * consumed event is raised; on failure the failed-to-purchase event is raised instead.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class BaseProductData : VisibleScriptableObject
{
	public event Action<BaseProductData> OnProductConsumed
	{
		add { _onProductConsumed += value; }
		remove { _onProductConsumed -= value; }
	}

	public event Action<BaseProductData> OnProductFailedToPurchase
	{
		add { _onProductFailedToPurchase += value; }
		remove { _onProductFailedToPurchase -= value; }
	}

	public string Name
	{
		get { return _name; }
	}

	public string Description
	{
		get { return _description; }
	}

	public Sprite Icon
	{
		get { return _icon; }
	}

	public BaseCostData Cost
	{
		get { return _cost; }
	}

	private event Action<BaseProductData> _onProductConsumed;
	private event Action<BaseProductData> _onProductFailedToPurchase;

	[SerializeField]
	private string _name;
	[SerializeField]
	[Multiline]
	private string _description;
	[SerializeField]
	private Sprite _icon;
	[SerializeField]
	private BaseCostData _cost;

	public virtual void Purchase()
	{
		// With no cost assigned, nothing is logged or bought and neither event fires.
		if (_cost == null)
		{
			return;
		}

		StoreAnalytics.Instance.LogNewPurchase(this);
		_cost.Purchase(OnCostPurchased);
	}

	protected abstract void Consume();

	/// <summary>
	/// The cost calls this back with the outcome. Consume runs before the consumed event, so
	/// listeners see the product already applied.
	/// </summary>
	private void OnCostPurchased(bool success)
	{
		if (success)
		{
			Consume();

			if (_onProductConsumed != null)
			{
				_onProductConsumed(this);
			}
		}
		else if (_onProductFailedToPurchase != null)
		{
			_onProductFailedToPurchase(this);
		}
	}
}
