using System;

/// <summary>
/// The wheels that touch the ground.
/// </summary>
[Flags]
public enum MotorcycleContactPoint
{
    None = 0,
    Rear = 1,
    Front = 2
}
