using System;

/// <summary>
/// What a product costs, and how it is paid.
/// </summary>
public abstract class BaseCostData : NestedScriptableObject
{
    /// <summary>
    /// Pays the cost, then calls onDone with whether it was paid.
    /// </summary>
    public abstract void Purchase(Action<bool> onDone);
}
