using System;
using System.Collections.Generic;

/// <summary>
/// The splits of a level's best run, saved, and of the current run. A checkpoint is a row of
/// alternative trigger zones, so a split names its row and the zone (column) passed.
/// </summary>
public class CheckpointTimes : ObscuredPersistentData<List<CheckpointTimes.Split>>
{
    [Serializable]
    public class Split
    {
        public int Row;
        public int Column;
        public float Seconds;
    }

    private readonly List<Split> _currentRun = new List<Split>();

    public CheckpointTimes(string levelId) : base(levelId + "-checkpoint-times") {}

    /// <summary>
    /// True once a best run was saved.
    /// </summary>
    public bool Initialized => _initialized;

    /// <summary>
    /// The best run's time at its last checkpoint, the finish; negative when there is none.
    /// </summary>
    public float GetBestTimeInSeconds()
    {
        Split finish = null;
        foreach (var split in Data)
        {
            if (finish == null || split.Row > finish.Row)
            {
                finish = split;
            }
        }

        return finish != null ? finish.Seconds : -1f;
    }

    /// <summary>
    /// The best run's time at that zone; negative when the best run did not pass it.
    /// </summary>
    public float GetBestTimeForCheckpointInSeconds(int row, int column)
    {
        var split = Data.Find(s => s.Row == row && s.Column == column);
        return split != null ? split.Seconds : -1f;
    }

    /// <summary>
    /// Rows are passed in order, so splits from this row on belong to an earlier try (before a
    /// respawn) and are dropped.
    /// </summary>
    public void UpdateCurrentCheckpointTime(int row, int column, float seconds)
    {
        _currentRun.RemoveAll(s => s.Row >= row);
        _currentRun.Add(new Split {Row = row, Column = column, Seconds = seconds});
    }

    /// <summary>
    /// Keeps the current run as the best one.
    /// </summary>
    public override void Save()
    {
        Data = new List<Split>(_currentRun);
        base.Save();
    }
}
