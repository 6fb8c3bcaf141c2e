/*
 * Keeps a level's frontflip and backflip counts, stored under the level id plus "-stunts"; the
 * increments change the loaded counts only, until Save writes them.
 */
using System;

/// <summary>
/// The flips done in a level.
/// </summary>
public class LevelStuntCount : ObscuredPersistentData<LevelStuntCount.Counts>
{
    [Serializable]
    public class Counts
    {
        public int Frontflips;
        public int Backflips;
    }

    public LevelStuntCount(string levelId) : base(levelId + "-stunts") {}

    public int Frontflips => Data.Frontflips;
    public int Backflips => Data.Backflips;
    /// <summary>
    /// Sum of both kinds of flip, e.g. 2 frontflips and 3 backflips give 5.
    /// </summary>
    public int TotalStunts => Data.Frontflips + Data.Backflips;

    public void IncrementFrontflip()
    {
        Data.Frontflips++;
    }

    public void IncrementBackflip()
    {
        Data.Backflips++;
    }
}
