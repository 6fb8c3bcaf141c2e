/// <summary>
/// Which levels of an open collection can be played.
/// </summary>
public enum LevelCollectionAccessibility
{
    AllLevelsOpen,
    AllLevelsLocked,
    LevelUnlockedOnPreviousLevelCompletion
}
