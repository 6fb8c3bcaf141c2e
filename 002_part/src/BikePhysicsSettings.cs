/*
 * Holds tuning values for bike physics in a resource-loaded singleton asset and exposes most
 * fields through read-only properties.
 */
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// Bike physics manager
/// </summary>
[ResourceSingleton("Assets/Resources/Settings", false)]
public class BikePhysicsSettings : ResourceSingleton<BikePhysicsSettings>
{
    /// <summary>
    /// This field has no public property, so only this class reads it; 0.0125 seconds means 80
    /// physics steps per second.
    /// </summary>
    [SerializeField] private float _fixedTimestep = 0.0125f;
    [SerializeField] private float _bikeSpeed = 170f;
    [SerializeField] private float _wheelie = 100f;
    [SerializeField] private float _horsie = 100f;
    [SerializeField] private float _bikerMovementSpeed = 8f;
    [SerializeField] private float _jumpForce = 3f;
    [SerializeField] private float _wheelMaxAngularVelocity = 50f;

    public float BikeSpeed => _bikeSpeed;

    public float Wheelie => _wheelie;

    public float Horsie => _horsie;

    public float BikerMovementSpeed => _bikerMovementSpeed;

    public float JumpForce => _jumpForce;

    public float WheelMaxAngularVelocity => _wheelMaxAngularVelocity;
}
