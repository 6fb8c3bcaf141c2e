using System;
using CodeStage.AntiCheat.ObscuredTypes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Holds the life count and persists it with ObscuredPrefs under "lives-total" after every change.
/// </summary>
public class LivesManager : SingletonMonoBehaviour<LivesManager>
{
	#region Public properties

	private static string LivesIdentifierPattern = "lives-total";

	public int Lives => _totalLives;

	public string LivesText => _livesSettings.Symbol + _totalLives;
	public UnityEvent NoMoreLivesEvent => _noMoreLivesEvent;

	#endregion

	#region Events

	public event Action<int, int> OnLivesValueChanged;
	public event Action<bool, long> OnTimerValueChanged;

	#endregion

	#region Private fields

	[SerializeField] private UnityEvent _noMoreLivesEvent;

	private int _totalLives;
	private LivesSettings _livesSettings;

	#endregion

	#region Public methods

	//In case we need to know how many lives the player has without waiting for initialise
	public static int GetCurrentLives()
	{
		// Falls back to LivesSettings.InitialAmount, as Initialise does.
		return ObscuredPrefs.GetInt(LivesIdentifierPattern, ResourceSingleton<LivesSettings>.Instance.InitialAmount);
	}

	public void AddLives(int amount)
	{
		// Amounts above 1 are added one at a time so listeners see each step, for example 3 lives
		// from 2 raises (2,3), (3,4), (4,5). Amounts of 1 or less, including negatives, raise a
		// single event.
		if (amount > 1)
		{
			// Counted in steps, not up to a fixed total, so a life that a listener takes on the way
			// (a pending level starting) stays taken.
			for (var step = 0; step < amount; step++)
			{
				var previousAmount = _totalLives++;

				OnLivesValueChanged?.Invoke(previousAmount, _totalLives);
			}
		}
		else
		{
			var previousAmount = _totalLives;
			_totalLives += amount;
			OnLivesValueChanged?.Invoke(previousAmount, _totalLives);
		}

		ObscuredPrefs.SetInt(LivesIdentifierPattern, _totalLives);
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Takes the cost of the level from the player.
	/// </summary>
	/// <param name="levelData"></param>
	/// <param name="triggerEventIfNoMoreLives"></param>
	/// <returns>Returns TRUE if the player has enough lives to play the level. Returns FALSE if the player has no sufficient lives to play the level</returns>
	public bool ConsumeLevelCost(LevelData levelData, bool triggerEventIfNoMoreLives = true)
	{
		var lifeCost = levelData.CostToPlay;

		// Refused loads leave the count unchanged. The no-lives event fires only when
		// triggerEventIfNoMoreLives is true.
		if (_totalLives < lifeCost)
		{
			if (triggerEventIfNoMoreLives)
			{
				_noMoreLivesEvent.Invoke();
			}

			return false;
		}

		var previousTotal = _totalLives;
		_totalLives -= lifeCost;

		OnLivesValueChanged?.Invoke(previousTotal, _totalLives);

		ObscuredPrefs.SetInt(LivesIdentifierPattern, _totalLives);
		ObscuredPrefs.Save();

		return true;
	}

	/// <summary>
	/// Use it to take an amount from the total living.
	/// </summary>
	/// <param name="amount"></param>
	/// <param name="triggerEventIfNoMoreLives"></param>
	/// <returns>Returns TRUE if the player has enough lives, otherwise returns FALSE.</returns>
	public bool ConsumeLives(int amount, bool triggerEventIfNoMoreLives = true)
	{
		if (_totalLives < amount)
		{
			if (triggerEventIfNoMoreLives)
			{
				_noMoreLivesEvent.Invoke();
			}

			return false;
		}

		var previousTotal = _totalLives;
		_totalLives -= amount;

		OnLivesValueChanged?.Invoke(previousTotal, _totalLives);

		ObscuredPrefs.SetInt(LivesIdentifierPattern, _totalLives);
		ObscuredPrefs.Save();

		return true;
	}

	public void UpdateExtraLivesDelay(bool show, long delay)
	{
		OnTimerValueChanged?.Invoke(show, delay);
	}

	#endregion

	#region SingletonMonoBehaviour implementation

	protected override void Initialise()
	{
		_livesSettings = ResourceSingleton<LivesSettings>.Instance;
		_totalLives =
			ObscuredPrefs.GetInt(LivesIdentifierPattern, _livesSettings.InitialAmount);

		// Previous and current are equal here, so listeners that react only to increases, such as
		// LevelManager, do nothing.
		OnLivesValueChanged?.Invoke(_totalLives, _totalLives);
	}

	#endregion
}
