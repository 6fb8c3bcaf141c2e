/*
 * Fades a UI Graphic's colour to _colour over the configured duration, building the tween on first
 * use and replaying it on later calls.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ColourTween : BaseTween
{
    [Header("Target")]
    [SerializeField]
    Graphic _target;

    [Header("Specific Settings")]
    [SerializeField]
    Color _colour;

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DOColor(_colour, _tweenSettings.Duration).SetAs(_tweenSettings);
            _tween.PlayForward();
        }
        else
        {
            // Unforced calls are ignored while the tween is mid-play; a finished, paused or forced
            // tween restarts from the beginning.
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.Restart();
        }
    }

    protected override void PlayTweenBackwards(bool force)
    {
        if (_tween == null)
        {
            _tween = _target.DOColor(_colour, _tweenSettings.Duration).SetAs(_tweenSettings);
            _tween.PlayBackwards();
        }
        else
        {
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;

            // Plays from the current position back toward the starting colour, rather than jumping
            // to the end first.
            _tween.PlayBackwards();
        }
    }
}
