/*
 * A component whose one public method forwards to LevelManager's ClearPendingLifeLevel.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;


public class ClearPendingLifeLevelHelper : MonoBehaviour
{
    public void ClearPendingLifeLevel()
    {
        SingletonMonoBehaviour<LevelManager>.Instance.ClearPendingLifeLevel();
    }
}
