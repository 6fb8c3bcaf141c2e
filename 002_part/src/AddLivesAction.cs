using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// Action to add lives to player.
/// </summary>
[Serializable]
public class AddLivesAction : BaseFrameworkAction
{
    [SerializeField]
    private int _livesAmount;

    /// <summary>
    /// Awards player with lives.
    /// </summary>
    public override void CompleteAction()
    {
        // The amount is set per asset in the inspector and passed through unchanged.
        LivesManager.Instance.AddLives(_livesAmount);
    }
}
