/*
 * Mirrors CurrencyManager's balance and multiplier on text fields, subscribing only while enabled.
 * A higher balance plays the earn effect and a lower or unchanged one plays the spend effect.
 * Plain text is the fallback when the chosen effect is missing.
 */
using UnityEngine;

public class CurrencyWidget : MonoBehaviour
{
	[SerializeField]
	private TextField _currencyText;
	[SerializeField]
	private TextField _currencyMultiplierText;
	[SerializeField]
	private TextUpdateEffect _earnEffect;
	[SerializeField]
	private TextUpdateEffect _spendEffect;

	/// <summary>
	/// The last balance seen, compared with each new value to choose between the earn and spend
	/// effects.
	/// </summary>
	private int _currencyAmount;

	private CurrencyManager _currencyManager;

	private void OnEnable()
	{
		_currencyManager = CurrencyManager.Instance;
		_currencyAmount = _currencyManager.Currency;

		if (_currencyText != null)
		{
			_currencyText.text = _currencyManager.CurrencyText;
		}

		_currencyManager.OnCurrencyValueChanged += CurrencyManagerOnCurrencyValueChanged;
		_currencyManager.OnCurrencyMultiplierChanged += CurrencyManagerOnCurrencyMultiplierChanged;
		// Called directly so the multiplier label is correct on enable without waiting for a
		// change.
		CurrencyManagerOnCurrencyMultiplierChanged(_currencyManager.CurrencyMultiplier);
	}

	private void OnDisable()
	{
		// Guards against a disable that happens before any enable has run.
		if (_currencyManager == null)
		{
			return;
		}
		
		_currencyManager.OnCurrencyValueChanged -= CurrencyManagerOnCurrencyValueChanged;
		_currencyManager.OnCurrencyMultiplierChanged -= CurrencyManagerOnCurrencyMultiplierChanged;
	}

	private void CurrencyManagerOnCurrencyValueChanged(int amount, int difference)
	{
		var earn = _currencyAmount < amount;
		_currencyAmount = amount;

		if (earn && _earnEffect != null)
		{
			_earnEffect.UpdateText(_currencyManager.CurrencyText);
		}
		else if (!earn && _spendEffect != null)
		{
			_spendEffect.UpdateText(_currencyManager.CurrencyText);
		}
		else if (_currencyText != null)
		{
			_currencyText.text = _currencyManager.CurrencyText;
		}
	}

	private void CurrencyManagerOnCurrencyMultiplierChanged(float currencyMultiplier)
	{
		if (_currencyMultiplierText == null)
		{
			return;
		}

		// A multiplier of 1 or less hides the label; 2.5 shows "x2.5".
		if (currencyMultiplier <= 1)
		{
			_currencyMultiplierText.gameObject.SetActive(false);
			return;
		}

		_currencyMultiplierText.text = "x" + currencyMultiplier;
		_currencyMultiplierText.gameObject.SetActive(true);
	}
}
