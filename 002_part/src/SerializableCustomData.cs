using System;

/// <summary>
/// Base of the plain data classes that settings assets hold in lists.
/// </summary>
[Serializable]
public abstract class SerializableCustomData
{
}
