/*
 * Rotates a Transform to _rotation over the configured duration, using the chosen RotateMode to
 * decide how the angles are reached. One tween is built on the first play call and is then
 * restarted or rewound.
 */
using UnityEngine;
using DG.Tweening;

public class RotationTween : BaseTween
{
    [Header("Target")]
    [SerializeField]
    Transform _target;

    [Header("Specific Settings")]
    [SerializeField]
    RotateMode _rotateMode;
    [SerializeField]
    Vector3 _rotation;

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DORotate(_rotation, _tweenSettings.Duration, _rotateMode).SetAs(_tweenSettings);
            _tween.PlayForward();
        }
        else
        {
            // Skips only when force is false and the tween is still running, so repeated calls
            // during playback do not restart it.
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.Restart();
        }
    }

    protected override void PlayTweenBackwards(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DORotate(_rotation, _tweenSettings.Duration, _rotateMode).SetAs(_tweenSettings);
            _tween.PlayBackwards();
        }
        else
        {
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.PlayBackwards();
        }
    }
}
