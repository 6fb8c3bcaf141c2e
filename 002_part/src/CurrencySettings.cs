/*
 * Serialized settings asset holding the starting currency amount and the display symbol that
 * CurrencyManager reads when it initialises.
 */
using UnityEngine;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;


[ResourceSingleton("Assets/Resources/Settings", false)]
public class CurrencySettings : ResourceSingleton<CurrencySettings>
{
    [SerializeField]
    private int _initialAmount = 0;
    [SerializeField]
    private string _symbol;

    public int InitialAmount { get{return _initialAmount;} set{_initialAmount = value;} }
    public string Symbol { get{return _symbol;} set{_symbol = value;} }
}
