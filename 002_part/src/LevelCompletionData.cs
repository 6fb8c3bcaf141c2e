/*
 * Persisted Locked, Open or Completed state keyed by an id; Update assigns a status and saves it
 * at once.
 */
using UnityEngine;

public class LevelCompletionData : ObscuredPersistentData<LevelCompletionData.Status>
{
    public enum Status{Locked, Open, Completed}

    public bool Locked{ get { return Data == Status.Locked; } }
    public bool Completed{ get { return Data == Status.Completed; } }

    public LevelCompletionData(string levelId) : base(levelId) {}

    public LevelCompletionData(string levelId, Status defaultStatus) : base(levelId) 
    {
        // The default is applied only while _initialized is false, and it is not saved here.
        if(!_initialized)
        {
            Data = defaultStatus;
        }
    }

    public void Update(Status newStatus)
    {
        Data = newStatus;
        Save();
    }
}
