/*
 * Keeps the player's currency total in memory and writes every change to ObscuredPrefs under one
 * key, saving at once. Initialise loads the stored total, falling back to
 * CurrencySettings.InitialAmount, and announces it. AddCurrency and SpendCurrency then change the
 * total, raise OnCurrencyValueChanged with the new total and the amount, and persist it. A
 * separate multiplier can scale additions and raises its own event when it changes.
 */
using VelraVel.Common.Runtime.Attributes;
using CodeStage.AntiCheat.ObscuredTypes;
using VelraVel.Common.Runtime.Utils;
using System;
using UnityEngine;
using UnityEngine.Events;

public class CurrencyManager : SingletonMonoBehaviour<CurrencyManager>
{
    [SerializeField]
    private UnityEvent _notEnoughCurrencyEvent;

    private event Action<int, int> _onCurrencyValueChanged;
    private event Action<float> _onCurrencyMultiplierChanged;

    public event Action<int, int> OnCurrencyValueChanged
    {
        add{_onCurrencyValueChanged += value;}
        remove{_onCurrencyValueChanged -= value;}
    }
    public event Action<float> OnCurrencyMultiplierChanged
    {
        add{_onCurrencyMultiplierChanged += value;}
        remove{_onCurrencyMultiplierChanged -= value;}
    }

    public int Currency { get { return _totalCurrency; } }
    public string CurrencyText { get { return _currencySettings.Symbol + _totalCurrency; } }
    public float CurrencyMultiplier { get { return _currencyMultiplier; } }
    public UnityEvent NotEnoughCurrencyEvent{get{return _notEnoughCurrencyEvent;}}

    private static string CurrencyIdentifierPattern = "currency-total";

    private int _totalCurrency = 0;
    private CurrencySettings _currencySettings = null;
    private float _currencyMultiplier = 1f;
    
    /// <summary>
    /// Reads the stored total straight from prefs without an instance; unlike Initialise, a missing
    /// key yields 0 rather than the settings' initial amount.
    /// </summary>
    public static int GetCurrentCurrency()
    {
        return ObscuredPrefs.GetInt(CurrencyIdentifierPattern, 0);
    }

    public void SetMultiplier(float multiplier)
    {
        // Differences under 0.001 count as no change, so setting 1.0005 while at 1.0 neither
        // stores the value nor raises the event.
        if(Math.Abs(multiplier - _currencyMultiplier) < 0.001f)
        {
            return;
        }

        _currencyMultiplier = multiplier;
        if(_onCurrencyMultiplierChanged != null)
        {
            _onCurrencyMultiplierChanged(multiplier);
        }
    }
    
    public void AddCurrency(int amount, bool applyMultiplier = false)
    {
        if(applyMultiplier)
        {
            // The product is truncated toward zero, so 15 with a 1.5 multiplier adds 22, not 22.5.
            amount = (int)(amount * _currencyMultiplier);
        }

        _totalCurrency += amount;

        if(_onCurrencyValueChanged != null)
        {   
            // Listeners receive the new total and the amount actually added after the multiplier;
            // the event fires before the value is persisted.
            _onCurrencyValueChanged(_totalCurrency, amount);
        }

        ObscuredPrefs.SetInt(CurrencyIdentifierPattern, _totalCurrency);
        ObscuredPrefs.Save();
    }

    public bool SpendCurrency(int amount, bool triggerEventIfNotEnoughCurrency = true)
    {
        // Spending exactly the whole balance is allowed and leaves 0; only a larger amount fails,
        // leaving the total and prefs untouched.
        if(amount > _totalCurrency)
        {
            if(triggerEventIfNotEnoughCurrency)
            {
                _notEnoughCurrencyEvent.Invoke();
            }
            return false;
        }

        _totalCurrency -= amount;
        
        if(_onCurrencyValueChanged != null)
        {
            // The second argument is the amount spent, passed as a positive number just like an
            // added amount.
            _onCurrencyValueChanged(_totalCurrency, amount);
        }

        ObscuredPrefs.SetInt(CurrencyIdentifierPattern, _totalCurrency);
        ObscuredPrefs.Save();

        return true;
    }

    protected override void Initialise()
    {
        _currencySettings = ResourceSingleton<CurrencySettings>.Instance;
        _totalCurrency = ObscuredPrefs.GetInt(CurrencyIdentifierPattern, _currencySettings.InitialAmount);

        if(_onCurrencyValueChanged != null)
        {
            _onCurrencyValueChanged(_totalCurrency, 0);
        }
    }
}
