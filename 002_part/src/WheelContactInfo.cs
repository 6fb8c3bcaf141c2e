/*
 * Serializable UnityEvent that passes a component plus an args object holding two flags, rear
 * wheel and grounded, set only by its constructor.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class WheelContactChangedHandler : UnityEvent<UnityEngine.Component, WheelContactInfoEventArgs> {}

[Serializable]
public class WheelContactInfoEventArgs {
    public WheelContactInfoEventArgs(bool isRearWheel, bool isGrounded) {
        this.IsRearWheel = isRearWheel;
        this.IsGrounded = isGrounded;
    }

    public bool IsRearWheel { get; private set; }
    public bool IsGrounded { get; private set; }
}
