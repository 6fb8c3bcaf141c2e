/*
 * Tracks progress through rows of checkpoint trigger zones. Each row is one checkpoint, and its
 * zones are alternatives that all close once any one of them is entered. InitializeCheckpoints
 * must run first, because it binds the timer, creates the CheckpointTimes store for the level and
 * subscribes to every zone. On each entry the handler records the elapsed time for that row and
 * zone. It then raises the checkpoint event, or for the final row it saves a first or an
 * equal-or-better run and raises the last-checkpoint event.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class CheckpointManager : MonoBehaviour
{
	#region Fields

	/// <summary>
	/// Held through the CheckpointTriggers wrapper because Unity does not serialize nested arrays.
	/// The row order is the checkpoint order, and the last row ends the run.
	/// </summary>
	[SerializeField] private CheckpointTriggers[] _checkpoints;
	[SerializeField] private OnCheckpointReachedEventHandler _onCheckpointReached = new OnCheckpointReachedEventHandler();
	[SerializeField] private OnCheckpointReachedEventHandler _onLastCheckpointReached = new OnCheckpointReachedEventHandler();
	/// <summary>
	/// Counts every entry the handler receives, including those that stop at a later guard.
	/// </summary>
	private int _numberOfCheckpointActivated;
	private Timer _timer;
	private CheckpointTimes _checkpointTimes;

	#endregion

	#region Properties

	public int NumberOfCheckpointActivated => _numberOfCheckpointActivated;
	public OnCheckpointReachedEventHandler OnCheckpointReached => _onCheckpointReached;
	public OnCheckpointReachedEventHandler OnLastCheckpointReached => _onLastCheckpointReached;

	#endregion

	#region Public methods

	/// <summary>
	/// Associates a timer to each checkpoint. Also load the data from PlayerPrefs of the whole road through each checkpoint.
	/// </summary>
	/// <param name="timer"></param>
	/// <param name="currentLevelData"></param>
	public void InitializeCheckpoints(Timer timer, LevelData currentLevelData)
	{
		_timer = timer;
		_checkpointTimes = new CheckpointTimes(currentLevelData.UniqueId);

		for (var i = 0; i < _checkpoints.Length; i++)
		{
			if (_checkpoints[i] == null)
				continue;

			for (var j = 0; j < _checkpoints[i].Length; j++)
			{
				var trigger = _checkpoints[i][j];
				if (trigger == null)
					continue;

				trigger.OnTriggerEntered.AddListener(OnCheckpointEntered);
			}
		}
	}


	/// <summary>
	/// This method should be called when the level is started. It deactivates the checkpoints if they have been accidentaly activated.
	/// </summary>
	public void ResetCheckpoints()
	{
		// Only the counter and the zone colliders are reset here, so times already recorded in
		// _checkpointTimes stay.
		_numberOfCheckpointActivated = 0;

		for (var i = 0; i < _checkpoints.Length; i++)
		{
			if (_checkpoints[i] == null)
				continue;

			for (var j = 0; j < _checkpoints[i].Length; j++)
			{
				var trigger = _checkpoints[i][j];
				if (trigger == null)
					continue;

				trigger.ResetCollider();
			}
		}
	}

	#endregion

	#region Event Listeners

	private void OnCheckpointEntered(Component sender, Collider otherCollider)
	{
		// Incremented before the guards, so an entry that arrives before InitializeCheckpoints, or
		// that belongs to no row, still counts.
		_numberOfCheckpointActivated++;

		if (_timer == null)
			return;

		if (_checkpoints == null || _checkpoints.Length == 0)
		{
			Debug.Log("The checkpoint list is null or empty.");
			return;
		}

		// Deactivates the collider of the checkpoint
		var checkpointRowIndex = -1;
		var checkpointColumnIndex = -1;
		CheckpointTriggers checkpointTriggerReached = null;
		// Like the init loops, this skips null rows and zones. A later match overwrites an earlier
		// one.
		for (var i = 0; i < _checkpoints.Length; i++)
		{
			var checkpointTrigger = _checkpoints[i];
			if (checkpointTrigger == null)
				continue;

			for (var j = 0; j < checkpointTrigger.Length; j++)
			{
				var checkpoint = checkpointTrigger[j];
				if (checkpoint == null || !checkpoint.Equals(sender))
					continue;

				checkpointTriggerReached = checkpointTrigger;
				checkpointRowIndex = i;
				checkpointColumnIndex = j;
			}
		}

		if (checkpointTriggerReached == null)
		{
			Debug.Log("The triggered checkpoint cannot be found.");
			return;
		}

		// Closing every zone of the matched row stops the alternatives of the same checkpoint from
		// firing again.
		for (var i = 0; i < checkpointTriggerReached.Length; i++)
		{
			if (checkpointTriggerReached[i] != null)
				checkpointTriggerReached[i].DisableCollider();
		}

		var reachCheckpointTime = (float)_timer.ElapsedTime.TotalSeconds;

		_checkpointTimes.UpdateCurrentCheckpointTime(checkpointRowIndex, checkpointColumnIndex, reachCheckpointTime);

		// Only the final row compares against the best overall time. For example, with three rows,
		// only row index 2 ends the run.
		if (checkpointRowIndex == _checkpoints.Length - 1)
		{
			var isFirstTime = !_checkpointTimes.Initialized;
			// Read before Save, so the event carries the previous best even when this run replaces
			// it.
			var bestTime = _checkpointTimes.GetBestTimeInSeconds();

			// An equal time also saves.
			if (isFirstTime || reachCheckpointTime <= bestTime)
			{
				_checkpointTimes.Save();
			}

			_onLastCheckpointReached.Invoke(this, new CheckpointReachedEventArgs(sender, bestTime, reachCheckpointTime, isFirstTime));
		}
		else
		{
			var bestTime = _checkpointTimes.GetBestTimeForCheckpointInSeconds(checkpointRowIndex,
				checkpointColumnIndex);

			// A negative best time marks a checkpoint with no recorded time, and it is reported as
			// a first time.
			_onCheckpointReached.Invoke(this, new CheckpointReachedEventArgs(sender, bestTime, reachCheckpointTime, bestTime < 0));
		}
	}

	#endregion
	

	/// <summary>
	/// One row of alternative zones, giving array-like Length and indexer access.
	/// </summary>
	[Serializable]
	private class CheckpointTriggers
	{
		[SerializeField] private TriggerZone[] _triggerZones;

		public int Length => _triggerZones.Length;

		public TriggerZone this[int index] => _triggerZones[index];

		public System.Collections.IEnumerator GetEnumerator() => _triggerZones.GetEnumerator();
	}
}

/// <summary>
/// Data passed to both checkpoint events. The setters are private, so listeners only read it.
/// </summary>
[Serializable]
public class CheckpointReachedEventArgs
{
	public bool IsFirstTime { get; private set; }
	public float BestTime { get; private set; }
	public float CurrentTime { get; private set; }
	public Component Checkpoint { get; private set; }

	public CheckpointReachedEventArgs(Component checkpoint, float bestTime, float currentTime, bool isFirstTime)
	{
		Checkpoint = checkpoint;
		BestTime = bestTime;
		CurrentTime = currentTime;
		IsFirstTime = isFirstTime;
	}
}
