/*
 * On Start, sets LevelManager's HideNextLevelAd flag to true.
 */
using UnityEngine;
using VelraVel.Common.Runtime.Utils;

public class HideNextLevelAd : MonoBehaviour
{
    private void Start()
    {
        SingletonMonoBehaviour<LevelManager>.Instance.HideNextLevelAd = true;
    }
}
