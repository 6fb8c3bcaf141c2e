/*
 * A singleton settings asset holding the helmet items; HelmetItems returns the serialized list
 * itself, so changes through it change the asset's list.
 */
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

/// <summary>
/// The helmets a rider can wear.
/// </summary>
[ResourceSingleton("Assets/Resources/Settings", false)]
public class HelmetCollection : ResourceSingleton<HelmetCollection>
{
    [SerializeField]
    private List<HelmetItem> _helmetItems;

    public List<HelmetItem> HelmetItems => _helmetItems;
}
