/*
 * One purchasable skin whose lock state is persisted in ObscuredPrefs under a key built from its
 * unique id. Locked reads true until Initialize loads the saved state, unless the cost is zero or
 * less.
 */
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class VehicleSkinItem : SerializableCustomData {
    [SerializeField]
    private string _uniqueId;
    [SerializeField]
    private int _cost;
    [SerializeField]
    private Texture _skin;
    private bool _locked = true;

    public int Cost { get { return this._cost; } }
    /// <summary>
    /// Cost at or below 0 makes the skin unlocked whatever _locked holds.
    /// </summary>
    public bool Locked { get { return this._locked && this._cost > 0; } }
    public string UniqueId { get { return this._uniqueId; } }
    public Texture Skin { get { return this._skin; } }

    public void Initialize() {
        if (this._cost == 0) {
            this._locked = false;
            return;
        }

        // With no saved value, a paid skin starts locked.
        this._locked = ObscuredPrefs.GetBool($"vehicleskinitem{this._uniqueId}", true);
    }

    public void Unlock() {
        if (!this.Locked)
            return;

        this._locked = false;
        ObscuredPrefs.SetBool($"vehicleskinitem{this._uniqueId}", false);
    }
}
