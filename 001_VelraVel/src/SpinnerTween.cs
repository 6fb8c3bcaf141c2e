/*
 * Drives a radial Image fill as a spinner. The fill grows to full in one direction, holds for
 * _pause seconds, then empties with the fill direction flipped and holds again. The whole Sequence
 * takes the shared settings, so loops repeat this cycle.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SpinnerTween : BaseTween
{
    [SerializeField]
    [Header("Target")]
    Image _target;

    [Header("Specific settings")]
    [SerializeField]
    bool _clockwise;
    [SerializeField]
    float _pause;

    void Setup()
    {
        var sequence = DOTween.Sequence();
        // Flipping fillClockwise before emptying makes the empty region chase the filled one, so
        // the motion keeps turning the same way instead of retracting.
        sequence.AppendCallback(() => { _target.fillClockwise = _clockwise; });
        // Each fill step carries its own ease, and SetAs later also applies the ease to the
        // Sequence as a whole.
        sequence.Append(_target.DOFillAmount(1, _tweenSettings.Duration).SetEase(_tweenSettings.Ease));
        sequence.AppendInterval(_pause);
        sequence.AppendCallback(() => { _target.fillClockwise = !_clockwise; });
        sequence.Append(_target.DOFillAmount(0, _tweenSettings.Duration).SetEase(_tweenSettings.Ease));
        sequence.AppendInterval(_pause);
        sequence.SetAs(_tweenSettings);
        _tween = sequence;
    }

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            Setup();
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
            Setup();
            _tween.PlayForward();
        }
        else
        {
            if (!force && !_tween.IsComplete() && _tween.IsPlaying())
                return;
            _tween.PlayBackwards();
        }
    }
}
