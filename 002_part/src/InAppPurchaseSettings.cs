/*
 * Resource-loaded singleton holding the product information dictionary, keyed by product id, that
 * the purchase setup reads.
 */
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingleton("Assets/Resources/Settings", false)]
public class InAppPurchaseSettings : ResourceSingleton<InAppPurchaseSettings>
{
	public StringIAPProductInformationDictionary ProductInformations
	{
		get { return _productInformations; }
		set { _productInformations = value; }
	}

	[SerializeField]
	private StringIAPProductInformationDictionary _productInformations;
}
