/*
 * Starts an endless punch-scale loop on a UI element and can smoothly rewind it to where it began.
 */
using UnityEngine;
using DG.Tweening;

public class Pulse : MonoBehaviour
{
    [SerializeField]
    RectTransform _target;

    [SerializeField]
    bool _punchTimeScaleIndependent = false;
    
    [SerializeField]
    float _punchMultiplier;

    [SerializeField]
    float _punchDuration;

    [SerializeField]
    int _punchVibrato;

    [SerializeField]
    float _punchElasticity;

    [SerializeField]
    float _delay;

    private Tweener _tweener;

    public void DoEffect()
    {
        Vector3 punch = _target.localScale * _punchMultiplier;
        // The punch scales with the current size, but z is fixed at 1.
        punch.z = 1.0f;

        _tweener = _target.DOPunchScale(punch, _punchDuration, _punchVibrato, _punchElasticity)
            .SetLoops(-1)
            .SetUpdate(_punchTimeScaleIndependent)
            .SetEase(Ease.Linear)
            .SetDelay(_delay);
    }

    public void DoResetToOriginalScale()
    {
        // Needs DoEffect to have run first, since only it creates the tweener.
        _tweener.SmoothRewind();
    }
}
