/*
 * Forwards each trigger entry on this object to a serialized event, passing itself as sender along
 * with the other collider.
 */
using VelraVel.Common.Runtime.Events;
using UnityEngine;
using UnityEngine.Events;

public class BodyTrigger : MonoBehaviour
{
    [SerializeField]
    private TriggerEventHandler _onTriggerEnterEvent;
    #region Properties

    public TriggerEventHandler OnTriggerEnterEvent 
    { 
        get
        {
            return _onTriggerEnterEvent;
        }
    }

    #endregion

    #region Methods

    private void OnTriggerEnter(Collider otherCollider)
    {
        _onTriggerEnterEvent.Invoke(this, otherCollider);
    }

    #endregion
}
