/*
 * Base for game-over widgets that each display one stat from a level controller.
 */
using UnityEngine;

public abstract class GameOverComponent : MonoBehaviour
{
    public abstract void ShowGameOverStat(LevelController levelController);
}
