/*
 * Scales a Transform to _scale over the configured duration. The tween is created on the first
 * forward or backward call and then reused.
 */
using UnityEngine;
using DG.Tweening;

public class ScaleTween : BaseTween
{
    [Header("Target")]
    [SerializeField]
    Transform _target;

    [Header("Specific Settings")]
    [SerializeField]
    Vector3 _scale;

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DOScale(_scale, _tweenSettings.Duration).SetAs(_tweenSettings);
            _tween.PlayForward();
        }
        else
        {
            // IsComplete and IsPlaying together detect a tween still in progress, and only that
            // case is skipped when force is false.
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.Restart();
        }
    }

    protected override void PlayTweenBackwards(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DOScale(_scale, _tweenSettings.Duration).SetAs(_tweenSettings);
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
