/*
 * Base for components holding a level id, whose setter hands the new id to the subclass.
 */
using UnityEngine;

public abstract class LevelInformation : MonoBehaviour
{
    public string LevelId
    {
        get
        {
            return _levelId;
        }

        set
        {
            UpdateLevelId(value);
        }
    }


    protected string _levelId;

    protected abstract void UpdateLevelId(string levelId);
}
