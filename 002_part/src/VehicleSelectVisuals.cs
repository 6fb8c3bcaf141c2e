/*
 * Shows the cost and locked state of the vehicle skin chosen in the selection manager. Start
 * fetches the manager singleton, subscribes to its selection event, and applies any current
 * selection at once. OnDisable unsubscribes and OnEnable subscribes again.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class VehicleSelectVisuals : MonoBehaviour
{
    [SerializeField]
    private TextField _costTextField;
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private string _costTextPrefix = "$";
    [SerializeField]
    private string _lockedBoolAnimatorParam = "Locked";

    private VehicleSelectManager _vehicleSelectManager;
    
    /// <summary>
    /// Reset and OnValidate fill the animator reference from this object while editing.
    /// </summary>
    private void Reset()
    {
        InitializeSerializedFields();
    }

    private void OnValidate()
    {
        InitializeSerializedFields();
    }

    private void Start()
    {
        _vehicleSelectManager = SingletonMonoBehaviour<VehicleSelectManager>.Instance;
        _vehicleSelectManager.OnSkinSelected += OnSkinSelected;

        // Without this call, the display would stay blank until the next selection event.
        if (_vehicleSelectManager.SelectedItem != null)
        {
            OnSkinSelected(_vehicleSelectManager.SelectedItem);
        }
    }

    private void OnEnable()
    {
        // Subscribes again when enabled after Start, which subscribed the first time.
        if (_vehicleSelectManager == null)
        {
            return;
        }

        _vehicleSelectManager.OnSkinSelected += OnSkinSelected;
    }

    private void OnDisable()
    {
        // The manager is null if Start has not run yet, so there is nothing to unsubscribe.
        if (_vehicleSelectManager == null)
        {
            return;
        }

        _vehicleSelectManager.OnSkinSelected -= OnSkinSelected;
    }

    private void InitializeSerializedFields()
    {
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
    }

    private void OnSkinSelected(VehicleSkinItem selectedSkin)
    {
        if (_costTextField != null)
        {
            // The prefix is joined to the cost as text, so "$" with a cost of 250 gives "$250".
            _costTextField.text = _costTextPrefix + selectedSkin.Cost;
        }
        
        // The locked flag is skipped when there is no animator or no parameter name.
        if (_animator == null || string.IsNullOrEmpty(_lockedBoolAnimatorParam))
        {
            return;
        }
        
        _animator.SetBool(_lockedBoolAnimatorParam, selectedSkin.Locked);
    }
}
