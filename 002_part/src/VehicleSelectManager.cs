using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using VelraVel.Common.Runtime.Utils;

/// <summary>
/// Owns skin selection and purchase. _lastUnlockedItem is what a level load reverts to when the
/// player is browsing a locked skin.
/// </summary>
public class VehicleSelectManager : SingletonMonoBehaviour<VehicleSelectManager> {
    private StoreAnalytics _storeAnalytics;
    private VehicleSkinItem _selectedItem;
    private VehicleSkinItem _lastUnlockedItem;
    private VehicleSkinCollection _vehicleSkinCollection;

    public event Action<VehicleSkinItem> OnSkinSelected;
    public event Action<VehicleSkinItem> OnSkinPurchased;
    public VehicleSkinItem SelectedItem { get { return this._selectedItem; } }
    public List<VehicleSkinItem> VehicleSkinItems { get { return this._vehicleSkinCollection.VehicleSkinItems; } }

    protected override void Initialise() {
        this._storeAnalytics = SingletonMonoBehaviour<StoreAnalytics>.Instance;
        // Keeps the saved skin id in ObscuredPrefs so it is harder to edit by hand.
        string selectedSkin = ObscuredPrefs.GetString("selectedskin", string.Empty);
        this._vehicleSkinCollection = ResourceSingleton<VehicleSkinCollection>.Instance;

        foreach (VehicleSkinItem skinItem in this._vehicleSkinCollection.VehicleSkinItems) {
            skinItem.Initialize();

            // With no saved id, the last unlocked skin in the list becomes the selection.
            if (string.IsNullOrEmpty(selectedSkin) && !skinItem.Locked) {
                this._selectedItem = skinItem;
                continue;
            }

            if (this._lastUnlockedItem == null && !skinItem.Locked)
                this._lastUnlockedItem = skinItem;

            // A saved id that matches no skin leaves _selectedItem null here.
            if (!selectedSkin.Equals(skinItem.UniqueId))
                continue;

            this._selectedItem = skinItem;
        }

        // A saved id that matched no skin falls back to the first unlocked one.
        if (this._selectedItem == null)
            this._selectedItem = this._lastUnlockedItem;

        // Makes the reverting target the current selection if it is usable.
        if (!this._selectedItem.Locked)
            this._lastUnlockedItem = this._selectedItem;

        SingletonMonoBehaviour<LevelManager>.Instance.OnLevelWillLoad += this.HandleOnLevelWillLoad;
        base.Initialise();
    }

    /// <summary>
    /// Apply the texture for the selected skin onto the vehicle material.
    /// </summary>
    public void ApplySelectedSkin() {
        if (this._selectedItem == null)
            return;

        if (this._vehicleSkinCollection.VehicleMaterial == null)
            return;

        this._vehicleSkinCollection.VehicleMaterial.mainTexture = this._selectedItem.Skin;
    }

    public void UnlockSelectedSkin() {
        if (this._selectedItem == null)
            return;

        if (!this._selectedItem.Locked)
            return;

        this._storeAnalytics.LogNewPurchase(this._selectedItem.UniqueId);
        // Analytics logs the attempt before the spend, so a failed spend is logged as an attempt
        // followed by a false result.
        if (!SingletonMonoBehaviour<CurrencyManager>.Instance.SpendCurrency(this._selectedItem.Cost, true)) {
            this._storeAnalytics.LogPurchaseCurrencyCostResult(this.SelectedItem.UniqueId, this._selectedItem.Cost, false);
            return;
        }

        this._selectedItem.Unlock();
        this._storeAnalytics.LogPurchaseCurrencyCostResult(this.SelectedItem.UniqueId, this._selectedItem.Cost, true);
        this._lastUnlockedItem = this._selectedItem;

        // OnSkinSelected fires too, so listeners swap locked UI for available UI after a purchase.
        if (this.OnSkinSelected != null)
            this.OnSkinSelected(this._selectedItem);

        if (this.OnSkinPurchased != null)
            this.OnSkinPurchased(this._selectedItem);
    }

    /// <summary>
    /// Revert the skin selection to the last skin that was unlocked or selectable from the start of the app.
    /// </summary>
    public void RevertToLastUnlockedSkin() {
        if (this._lastUnlockedItem == this._selectedItem)
            return;

        this.SelectSkin(this._lastUnlockedItem);
    }

    /// <summary>
    /// Select a skin with given index in the list.
    /// </summary>
    /// <param name="index"> Index of the skin to be selected. </param>
    public void SelectSkin(int index) {
        // Negative indices are not rejected here. The callers pass wrapped, non-negative values.
        if (index > this.VehicleSkinItems.Count - 1)
            return;

        this.SelectSkin(this.VehicleSkinItems[index]);
    }

    /// <summary>
    /// Selected the given skin.
    /// </summary>
    public void SelectSkin(VehicleSkinItem skin) {
        if (skin == null)
            return;

        this._selectedItem = skin;
        if (!this._selectedItem.Locked)
            this._lastUnlockedItem = skin;

        // With no material, the selection still changes, but OnSkinSelected does not fire.
        if (this._vehicleSkinCollection.VehicleMaterial == null)
            return;

        this._vehicleSkinCollection.VehicleMaterial.mainTexture = this._selectedItem.Skin;
        if (this.OnSkinSelected != null)
            this.OnSkinSelected(this._selectedItem);
    }

    /// <summary>
    /// Keeps a locked skin that was only being previewed from being carried into a level.
    /// </summary>
    private void HandleOnLevelWillLoad(LevelData data) {
        this.RevertToLastUnlockedSkin();
    }
}
