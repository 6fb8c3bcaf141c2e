using System;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// An app store product: its type and its id in each store.
/// </summary>
[Serializable]
public class IAPProductInformation
{
    [SerializeField]
    private ProductType _productType;
    [SerializeField]
    private string _appleProductId;
    [SerializeField]
    private string _androidProductId;

    public ProductType ProductType => _productType;
    public string AppleProductId => _appleProductId;
    public string AndroidProductId => _androidProductId;
}
