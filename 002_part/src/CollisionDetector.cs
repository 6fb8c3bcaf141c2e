/*
 * Reports a wheel as grounded while its collider keeps touching something and as airborne when a
 * touch ends, marking each report as rear or front.
 */
using UnityEngine;

public class CollisionDetector : MonoBehaviour
{
    [SerializeField]
    private bool _isRearWheel;

    [SerializeField]
    private WheelContactChangedHandler _onWheelContactChanged;

    #region Methods
    private void OnCollisionStay(Collision collisionInfo)
    {
        var contacts = collisionInfo.contacts.Length;

        for (var i = 0; i < contacts; ++i)
        {
            // One grounded report is sent per contact point, and all of them are the same.
            _onWheelContactChanged.Invoke(this, new WheelContactInfoEventArgs(_isRearWheel, true));
        }
    }

    private void OnCollisionExit(Collision collisionInfo)
    {
        _onWheelContactChanged.Invoke(this, new WheelContactInfoEventArgs(_isRearWheel, false));
    }
    #endregion
}
