/*
 * Hands each listed component the level's stats before the screen's transition in. With no
 * components or no level controller, the transition starts without them.
 */
using VelraVel.Common.Runtime.Gui;
using UnityEngine;

public class GameOverScreen : BaseScreen
{
    [SerializeField]
    private LevelController _levelController;

    [SerializeField]
    private GameOverComponent[] _components;

    protected override bool BeginTransitionIn()
    {
        if (_components == null || _components.Length == 0 || _levelController == null)
            return base.BeginTransitionIn();

        foreach(GameOverComponent component in _components)
        {
            component.ShowGameOverStat(_levelController);
        }

        return base.BeginTransitionIn();
    }
}
