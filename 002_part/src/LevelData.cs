/*
 * One serialized level: its id, play cost, scene and optional asset bundle URL, plus a completion
 * record created by Initialize, which must run before Locked, Completed, CompleteLevel or Unlock
 * are used.
 */
using System;
using VelraVel.Common.Runtime.Data;
using UnityEngine;


[Serializable]
public class LevelData
{
    [SerializeField]
    private string _uniqueId;
    [SerializeField]
    private int _costToPlay;
    [SerializeField]
    private string _assetBundleUrl;
    [SerializeField]
    private SceneField _scene;
    
    private LevelCompletionData _completionStatus = null;

    /// <summary>
    /// Relies on SceneField converting implicitly to int.
    /// </summary>
    public int BuildIndex{ get { return _scene; } }
    public int CostToPlay{get{return _costToPlay;}}
    public bool Locked{ get { return _completionStatus.Locked; } }
    public bool Completed { get { return _completionStatus.Completed; } }
    public bool IsRemote{ get{ return !string.IsNullOrEmpty(_assetBundleUrl); } }
    public string UniqueId{ get { return _uniqueId; } }
    public string AssetBundleUrl{ get { return _assetBundleUrl; } }

    public void Initialize(LevelCompletionData.Status defaultState = LevelCompletionData.Status.Locked)
    {
        _completionStatus = new LevelCompletionData(_uniqueId, defaultState);
    }

    public void CompleteLevel()
    {
        // An already completed level is left alone, which avoids a redundant save.
        if(_completionStatus.Completed)
        {
            return;
        }

        _completionStatus.Update(LevelCompletionData.Status.Completed);
    }

    public void Unlock()
    {
        // Only a locked level moves to Open, so unlocking never downgrades a completed level.
        if(_completionStatus.Locked)
        {
            _completionStatus.Update(LevelCompletionData.Status.Open);
        }
    }
}
