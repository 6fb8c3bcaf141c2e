using UnityEngine;

/// <summary>
/// Base framework action for completing actions on runtime, for tutorials and rewards.
/// </summary>
public abstract class BaseFrameworkAction : NestedScriptableObject
{
    /// <summary>
    /// Custom action invoked on completion.
    /// </summary>
    public abstract void CompleteAction();
}
