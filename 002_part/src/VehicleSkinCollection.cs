/*
 * Settings asset that holds the shared vehicle material and the skin list. VehicleSelectManager
 * reads the list and writes the selected skin's texture onto this material.
 */
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingleton("Assets/Resources/Settings", false)]
public class VehicleSkinCollection : ResourceSingleton<VehicleSkinCollection> {
    [SerializeField]
    private Material _vehicleMaterial;
    [SerializeField]
    private List<VehicleSkinItem> _vehicleSkinItems;

    public Material VehicleMaterial {
        get { return this._vehicleMaterial;}
        set { this._vehicleMaterial = value;}
    }
    public List<VehicleSkinItem> VehicleSkinItems {
        get { return this._vehicleSkinItems; }
        set { this._vehicleSkinItems = value; }
    }
}
