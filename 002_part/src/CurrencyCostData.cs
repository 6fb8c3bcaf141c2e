using System;
using UnityEngine;

/// <summary>
/// A cost paid in the game's currency.
/// </summary>
public class CurrencyCostData : BaseCostData
{
    [SerializeField]
    private int _amount;

    public override void Purchase(Action<bool> onDone)
    {
        var success = CurrencyManager.Instance.SpendCurrency(_amount);
        StoreAnalytics.Instance.LogPurchaseCurrencyCostResult(this, _amount, success);
        onDone(success);
    }
}
