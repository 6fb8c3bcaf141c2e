/*
 * Drives one animator bool from a checkpoint's activated state and sets it to true on start. The
 * two-argument overload takes an event sender, ignores it and forwards the flag.
 */
using UnityEngine;

public class CheckpointAnimator : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private string _idleStringParam;

    private void Start()
    {
        SetAnimatorState(true);
    }

    public void SetAnimatorState(Component sender, bool activated)
    {
        SetAnimatorState(activated);
    }

    public void SetAnimatorState(bool activated)
    {
        if (_animator == null || string.IsNullOrEmpty(_idleStringParam))
            return;

        _animator.SetBool(_idleStringParam, activated);
    }
}
