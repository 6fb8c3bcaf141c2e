using UnityEngine;

/// <summary>
/// Base of the assets that stand as files of their own, such as store products.
/// </summary>
public abstract class VisibleScriptableObject : ScriptableObject
{
}
