using VelraVel.Common.Runtime.Attributes;
using UnityEngine;

/// <summary>
/// Something that follows real time, even while the game is closed; RealtimeKeeper initialises it
/// after the first scene load and then updates it every frame.
/// </summary>
public abstract class IRealtime : ScriptableObject
{
    /// <summary>
    /// Ticks between two steps.
    /// </summary>
    [TimeSpan]
    [SerializeField]
    protected long _delay;

    public abstract void Initialise();

    public abstract void UpdateTime();
}
