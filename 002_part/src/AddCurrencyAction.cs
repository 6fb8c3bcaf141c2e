using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// Action to add currency to player.
/// </summary>
[Serializable]
public class AddCurrencyAction : BaseFrameworkAction
{
    [SerializeField]
    private int _currencyAmount;

    /// <summary>
    /// Awards player with currency.
    /// </summary>
    public override void CompleteAction()
    {
        // The amount comes from the serialized field, so each action asset grants its own fixed
        // sum.
        CurrencyManager.Instance.AddCurrency(_currencyAmount, false);
    }
}
