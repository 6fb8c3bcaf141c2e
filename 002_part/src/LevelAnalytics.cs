/*
 * Sends level analytics as custom events, each named by joining an action prefix with the level's
 * UniqueId. It remembers the last level it was given, so the exit and menu events can name it.
 * Deaths only raise a local count and send nothing.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Analytics;

public class LevelAnalytics : SingletonMonoBehaviour<LevelAnalytics>
{
    private int _deathCount;

    private LevelData _levelData;

    #region Properties

    #endregion

    #region Methods

    /// <summary>
    /// The exit event needs a logged level to name.
    /// </summary>
    protected override void CleanUp()
    {
        if(_levelData == null)
            return;

        Analytics.CustomEvent("exit_level_" + _levelData.UniqueId);

        base.CleanUp();
    }

    public void LogLevelStarted(LevelData levelData)
    {
        _levelData = levelData;

        Analytics.CustomEvent("play_level_" + _levelData.UniqueId);
    }

    public void LogDeathForLevelData(LevelData levelData, Vector3 position)
    {
        _levelData = levelData;

        _deathCount++;
    }

    public void LogLevelCompleted(LevelData levelData, float currentTime, float bestTime)
    {
        _levelData = levelData;

        Analytics.CustomEvent("completed_level_" + _levelData.UniqueId);
    }

    public void LogLevelReplay(LevelData levelData)
    {
        _levelData = levelData;

        Analytics.CustomEvent("replay_level_" + _levelData.UniqueId);
    }

    public void LogReturnToMenu()
    {
        if(_levelData == null)
            return;

        Analytics.CustomEvent("goto_menu_level_" + _levelData.UniqueId);
    }
    #endregion
}
