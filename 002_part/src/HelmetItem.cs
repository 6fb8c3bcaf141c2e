using System;
using UnityEngine;

[Serializable]
public class HelmetItem : SerializableCustomData
{
    [SerializeField]
    private string _uniqueId;
    [SerializeField]
    private GameObject _helmet;

    public string UniqueId => _uniqueId;

    /// <summary>
    /// The prefab put on the rider; its instances are found again by its name.
    /// </summary>
    public GameObject Helmet => _helmet;
}
