using System;
using UnityEngine;

/// <summary>
/// Counts scaled play time once started, while not paused.
/// </summary>
public class Timer : MonoBehaviour
{
    private float _elapsedSeconds;
    private bool _started;
    private bool _paused;

    public TimeSpan ElapsedTime => TimeSpan.FromSeconds(_elapsedSeconds);

    private void Update()
    {
        if (_started && !_paused)
        {
            _elapsedSeconds += Time.deltaTime;
        }
    }

    public void StartTimer()
    {
        _started = true;
        _paused = false;
    }

    public void Pause()
    {
        _paused = true;
    }

    /// <summary>
    /// A timer that has not been started yet stays stopped.
    /// </summary>
    public void Resume()
    {
        _paused = false;
    }

    /// <summary>
    /// Back to zero; counting goes on at once, or waits for StartTimer when waitForStart is set.
    /// </summary>
    public void Restart(bool waitForStart)
    {
        _elapsedSeconds = 0f;
        _paused = false;
        _started = !waitForStart;
    }
}
