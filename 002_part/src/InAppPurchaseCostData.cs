using System;
using UnityEngine;

/// <summary>
/// A cost paid in the app store, for a product of InAppPurchaseSettings.
/// </summary>
public class InAppPurchaseCostData : BaseCostData
{
    [SerializeField]
    private string _productId;

    public override void Purchase(Action<bool> onDone)
    {
        InAppPurchaseManager.Instance.PurchaseProduct(_productId, (success, error) =>
        {
            StoreAnalytics.Instance.LogPurchaseCostResult(this, "in_app_purchase", success, error);
            onDone(success);
        });
    }
}
