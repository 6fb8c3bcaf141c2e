using System.Collections.Generic;
using VelraVel.Common.Runtime.Gui;
using UnityEngine;

/// <summary>
/// Shows one screen at a time, by ScreenIndex, and keeps the way back through the screens shown
/// before.
/// </summary>
public class ScreenController : MonoBehaviour
{
    /// <summary>
    /// One screen per ScreenIndex, in its order.
    /// </summary>
    [SerializeField]
    private BaseScreen[] _screens;

    protected Rewired.Player _playerInput;
    protected ScreenIndex _currentScreenIndex;

    private readonly Stack<ScreenIndex> _history = new Stack<ScreenIndex>();

    protected virtual void Awake()
    {
        _playerInput = GameInputManager.Instance.MainPlayer;
    }

    /// <summary>
    /// Starts on the in-game screen with every other screen hidden.
    /// </summary>
    protected virtual void Start()
    {
        _history.Clear();
        _currentScreenIndex = ScreenIndex.InGame;

        for (var i = 0; i < _screens.Length; i++)
        {
            if (_screens[i] == null)
            {
                continue;
            }

            if (i == (int)_currentScreenIndex)
            {
                _screens[i].Show();
            }
            else
            {
                _screens[i].Hide();
            }
        }
    }

    /// <summary>
    /// Cancel goes back one screen.
    /// </summary>
    protected virtual void Update()
    {
        if (_playerInput.GetButtonDown((int)DefaultActionId.Cancel))
        {
            ShowPreviousScreen();
        }
    }

    public void ShowScreen(ScreenIndex screenIndex)
    {
        if (screenIndex == _currentScreenIndex)
        {
            return;
        }

        _history.Push(_currentScreenIndex);
        ShowOnly(_currentScreenIndex, screenIndex);
    }

    public void ShowPreviousScreen()
    {
        if (_history.Count == 0)
        {
            return;
        }

        ShowOnly(_currentScreenIndex, _history.Pop());
    }

    private void ShowOnly(ScreenIndex previous, ScreenIndex next)
    {
        var previousScreen = GetScreen(previous);
        if (previousScreen != null)
        {
            previousScreen.Hide();
        }

        _currentScreenIndex = next;

        var nextScreen = GetScreen(next);
        if (nextScreen != null)
        {
            nextScreen.Show();
        }
    }

    private BaseScreen GetScreen(ScreenIndex screenIndex)
    {
        var index = (int)screenIndex;
        return index < _screens.Length ? _screens[index] : null;
    }
}
