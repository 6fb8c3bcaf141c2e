/*
 * Moves a Transform's local position to _translation, and the Relative setting makes that an
 * offset from where it starts. The tween is built on the first play call and reused after.
 */
using UnityEngine;
using DG.Tweening;

public class LocalTranslateTween : BaseTween
{
    [SerializeField]
    [Header("Target")]
    private Transform _target;

    [Header("Specific Settings")]
    [SerializeField]
    private Vector3 _translation;

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            // Duration is passed here because TweenParams carries no duration. SetAs applies
            // loops, ease, relativity, auto-kill and update mode through the TweenSettings
            // conversion.
            _tween = _target.DOLocalMove(_translation, _tweenSettings.Duration).SetAs(_tweenSettings);
            _tween.PlayForward();
        }
        else
        {
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.Restart();
        }
    }

    protected override void PlayTweenBackwards(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DOLocalMove(_translation, _tweenSettings.Duration).SetAs(_tweenSettings);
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
