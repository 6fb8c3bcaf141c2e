/*
 * A serialized ordered list of levels with its own lock state, held in a LevelCompletionData, and
 * an accessibility mode that decides which levels start open. Initialize must run first. It builds
 * the collection's record and then each level's record in list order, so a level's default can
 * read the state of the one before it. CompleteLevel, UnlockLevel and Unlock then change level
 * states and track the last unlocked level. GetNextLevel walks the list and wraps around at the
 * end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelCollection
{
    [SerializeField]
    private bool _startUnlocked = false;
    [SerializeField]
    private string _uniqueId;
    [SerializeField]
    private LevelCollectionAccessibility _levelAccessibility = LevelCollectionAccessibility.AllLevelsOpen;
    [SerializeField]
    private List<LevelData> _levels = null;

    private LevelData _lastUnlockedLevel = null;
    private LevelCompletionData _completionStatus = null;

    public bool Locked{ get { return _completionStatus.Locked; } }
    public bool Completed
    {
        get
        {
            foreach(var level in _levels)
            {
                if(!level.Completed)
                {
                    return false;
                }
            }
            // An empty level list counts as completed.
            return true;
        }
    }
    public string UniqueId{ get { return _uniqueId; } }
    public LevelData LastUnlockedLevel{get{return _lastUnlockedLevel;}}
    public LevelData LastLevel{get{return _levels == null|| _levels.Count == 0 ? null : _levels[_levels.Count-1];}}
    public List<LevelData> Levels { get { return _levels; } }

    public void Initialize()
    {
        var defaultCompletionStatus = _startUnlocked ? LevelCompletionData.Status.Open : LevelCompletionData.Status.Locked;
        _completionStatus = new LevelCompletionData(_uniqueId, defaultCompletionStatus);

        // A level with an empty id is logged and skipped, so it never gets a completion record.
        for(int i = 0;i < _levels.Count;i++)
        {
            var level = _levels[i];
            if(string.IsNullOrEmpty(level.UniqueId))
            {
                Debug.Log("Invalid level in level collection" + this.UniqueId);
                continue;
            }

            level.Initialize(GetChildDefaultStatus(i));
            if(!level.Locked)
            {
                // Ends as the highest-index level that is open or completed.
                _lastUnlockedLevel = level;
            }
        }
    }

    public void Unlock()
    {
        if(_completionStatus.Locked)
        {
            _completionStatus.Update(LevelCompletionData.Status.Open);
        }

        for(int i = 0;i < _levels.Count;i++)
        {
            var level = _levels[i];
            if(string.IsNullOrEmpty(level.UniqueId))
            {
                Debug.Log("Invalid level in level collection" + this.UniqueId);
                continue;
            }
            
            // Only levels whose default is now Open are opened: all of them in AllLevelsOpen mode,
            // the first and those after a completed level in sequential mode, and none in
            // AllLevelsLocked mode.
            if(GetChildDefaultStatus(i) == LevelCompletionData.Status.Open && level.Locked)
            {
                UnlockLevel(level);
            }
        }
    }

    public bool CompleteLevel(LevelData levelData)
    {
        // Returns false for a level outside this collection or one already completed, so a repeat
        // call changes nothing.
        if(!_levels.Contains(levelData) || levelData.Completed)
        {
            return false;
        }

        levelData.CompleteLevel();

        // Only the LevelUnlockedOnPreviousLevelCompletion mode opens the next level here; other
        // modes just mark the level completed.
        if(_levelAccessibility != LevelCollectionAccessibility.LevelUnlockedOnPreviousLevelCompletion)
        {
            return true;
        }

        for(int i = 0; i < _levels.Count; i++)
        {
            if(_levels[i] != levelData)
            {
                continue;
            }
            if(i == _levels.Count - 1)
            {
                break;
            }
            _lastUnlockedLevel = _levels[i+1];
            _lastUnlockedLevel.Unlock();
            break;
        }
        return true;
    }

    public bool UnlockLevel(LevelData levelData)
    {
        // Fails for a level outside this collection and for one already open or completed.
        if(!_levels.Contains(levelData) || !levelData.Locked)
        {
            return false;
        }

        levelData.Unlock();
        _lastUnlockedLevel = levelData;
        return true;
    }

    public LevelData GetNextLevel(LevelData level)
    {
        if(level == null || _levels.Count == 0)
        {
            return null;
        }

        // A level outside the list and the last level both wrap to the first: with three levels,
        // the one after index 2 is index 0.
        if(!_levels.Contains(level) || level == LastLevel)
        {
            return _levels[0];
        }

		for(int i = 0; i < _levels.Count; i++)
		{
			if(_levels[i] != level)
			{
				continue;
			}
			if(i < _levels.Count - 1)
			{
				return _levels[i+1];
			}
		}
        return _levels[0];
    }

    private LevelCompletionData.Status GetChildDefaultStatus(int levelIndex)
    {
        // While the collection itself is locked, every level defaults to Locked.
        if(_completionStatus.Locked)
        {
            return _completionStatus.Data;
        }
        
        if(_levelAccessibility == LevelCollectionAccessibility.AllLevelsOpen)
        {
            return LevelCompletionData.Status.Open;
        }
        
        if(_levelAccessibility != LevelCollectionAccessibility.AllLevelsLocked && levelIndex == 0)
        {
            return LevelCompletionData.Status.Open;
        }

        if(levelIndex > 0 && _levelAccessibility == LevelCollectionAccessibility.LevelUnlockedOnPreviousLevelCompletion)
        {
            var previousLevel = _levels[levelIndex - 1];
			// For example, with level 0 completed and level 1 not, level 1 defaults to Open and
			// level 2 to Locked.
			return previousLevel.Completed ? LevelCompletionData.Status.Open : LevelCompletionData.Status.Locked;
        }
        return LevelCompletionData.Status.Locked;
    }
}
