using VelraVel.Common.Runtime.Gui;

/// <summary>
/// Offered when the player skips a level whose next level is still locked.
/// </summary>
public class SkipLevelScreen : BaseScreen
{
    /// <summary>
    /// The level after the current one in its collection (the first one after the last).
    /// </summary>
    public LevelData NextLevel
    {
        get
        {
            var levelManager = LevelManager.Instance;
            if (levelManager.CurrentLevelCollection == null)
            {
                return null;
            }

            return levelManager.CurrentLevelCollection.GetNextLevel(levelManager.CurrentLevelData);
        }
    }
}
