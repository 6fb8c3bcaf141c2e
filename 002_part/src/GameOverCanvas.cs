/*
 * Passes the finished level to each listed game-over component so each fills in its own stat.
 */
using UnityEngine;

public class GameOverCanvas : MonoBehaviour
{
    [SerializeField]
    GameOverComponent[] _components;

    public void ShowGameOverStats(LevelController levelController)
    {
        foreach(GameOverComponent component in _components)
        {
            component.ShowGameOverStat(levelController);
        }
    }
}
