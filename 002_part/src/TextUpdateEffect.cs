using UnityEngine;

/// <summary>
/// Base for components that present a new text value.
/// </summary>
public abstract class TextUpdateEffect : MonoBehaviour
{
    public abstract void UpdateText(string text);
}
