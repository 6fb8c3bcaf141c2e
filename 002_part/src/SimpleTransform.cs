using UnityEngine;

/// <summary>
/// A copy of a transform's local position, rotation and scale.
/// </summary>
public class SimpleTransform
{
    public Vector3 Position { get; private set; }
    public Quaternion Rotation { get; private set; }
    public Vector3 Scale { get; private set; }

    public SimpleTransform(Transform transform)
    {
        Position = transform.localPosition;
        Rotation = transform.localRotation;
        Scale = transform.localScale;
    }
}
