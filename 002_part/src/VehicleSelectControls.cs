/*
 * Connects the skin selection UI to VehicleSelectManager. Next and previous step a local index
 * through the skin list and select through the manager. The manager's OnSkinSelected event then
 * raises the locked or available UnityEvent. Start applies the saved selection and subscribes.
 * OnEnable and OnDisable keep the subscription in step once the manager is known.
 */
using System;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Events;

public class VehicleSelectControls : MonoBehaviour {
    [SerializeField]
    private UnityEvent _onSelectedLockedItem;
    [SerializeField]
    private UnityEvent _onSelectedAvailableItem;
    private int _selectedIndex;
    private VehicleSelectManager _vehicleSelectManager;

    private void Start() {
        this._vehicleSelectManager = SingletonMonoBehaviour<VehicleSelectManager>.Instance;
        this._vehicleSelectManager.ApplySelectedSkin();
        this.InvokeSelectionEvents(this._vehicleSelectManager.SelectedItem);
        this._vehicleSelectManager.OnSkinSelected += this.InvokeSelectionEvents;
        this._selectedIndex = 0;

        // Finds the selected skin's position. If it is absent, the index ends equal to Count.
        while (this._selectedIndex < this._vehicleSelectManager.VehicleSkinItems.Count) {
            if (this._vehicleSelectManager.VehicleSkinItems[this._selectedIndex] == this._vehicleSelectManager.SelectedItem)
                break;
            this._selectedIndex++;
        }
    }

    /// <summary>
    /// Subscribes again when enabled after Start, which subscribed the first time.
    /// </summary>
    private void OnEnable() {
        if (this._vehicleSelectManager == null)
            return;
        this._vehicleSelectManager.OnSkinSelected += this.InvokeSelectionEvents;
    }

    private void OnDisable() {
        if (this._vehicleSelectManager == null)
            return;
        this._vehicleSelectManager.OnSkinSelected -= this.InvokeSelectionEvents;
    }

    public void PurchaseCurrentSkin() {
        this._vehicleSelectManager.UnlockSelectedSkin();
    }

    public void ShowNext() {
        // Selection goes through the manager, which raises OnSkinSelected only when the collection
        // has a vehicle material. The UI events depend on that.
        this._selectedIndex = Utils.WrapIndex(this._selectedIndex + 1, this._vehicleSelectManager.VehicleSkinItems.Count);
        this._vehicleSelectManager.SelectSkin(this._selectedIndex);
    }

    public void ShowPrevious() {
        this._selectedIndex = Utils.WrapIndex(this._selectedIndex - 1, this._vehicleSelectManager.VehicleSkinItems.Count);
        this._vehicleSelectManager.SelectSkin(this._selectedIndex);
    }

    /// <summary>
    /// A null skin is ignored. Otherwise exactly one of the two events fires, chosen by Locked.
    /// </summary>
    private void InvokeSelectionEvents(VehicleSkinItem selectedSkin) {
        if (selectedSkin == null)
            return;

        if (selectedSkin.Locked)
            this._onSelectedLockedItem.Invoke();
        else
            this._onSelectedAvailableItem.Invoke();
    }
}
