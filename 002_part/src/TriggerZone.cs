using VelraVel.Common.Runtime.Events;
using UnityEngine;

/// <summary>
/// A trigger collider that reports what enters it and whether it is active. The state event
/// drives CheckpointLights.SetLightState and CheckpointAnimator.SetAnimatorState. The collider is
/// the one on the same GameObject.
/// </summary>
public class TriggerZone : MonoBehaviour
{
    [SerializeField] private Collider _collider;
    [SerializeField] private TriggerEventHandler _onTriggerEntered = new TriggerEventHandler();
    [SerializeField] private TriggerColliderStateEventHandler _onColliderStateChanged = new TriggerColliderStateEventHandler();

    public TriggerEventHandler OnTriggerEntered => _onTriggerEntered;

    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }

            return _collider;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        _onTriggerEntered.Invoke(this, other);
    }

    public void DisableCollider()
    {
        SetColliderState(false);
    }

    public void ResetCollider()
    {
        SetColliderState(true);
    }

    private void SetColliderState(bool active)
    {
        Collider.enabled = active;
        _onColliderStateChanged.Invoke(this, active);
    }
}
