using UnityEngine;

/// <summary>
/// Base of the assets that live inside another asset, such as a product's action.
/// </summary>
public abstract class NestedScriptableObject : ScriptableObject
{
}
