/*
 * Serializable UnityEvent types that pass a LevelCollection or LevelData to their handlers.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class FailedAttemptToLoadLevelCollectionHandler : UnityEvent<LevelCollection>{}
[System.Serializable]
public class FailedAttemptToLoadLevelHandler : UnityEvent<LevelData>{}
