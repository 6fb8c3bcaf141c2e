using UnityEngine;

/// <summary>
/// Keeps this object alive across scene loads once it starts.
/// </summary>
public class DontDestroy : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}
