/*
 * Scrolls the main texture offset of the material a UI Graphic renders with, tweening it to
 * _textureOffset through a generic getter/setter tween. The tween is created on first play and
 * reused. Forward calls restart it, and backward calls rewind it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TextureOffsetTween : BaseTween
{
    [Header("Target")]
    [SerializeField]
    Graphic _target;

    [Header("Specific Settings")]
    [SerializeField]
    Vector2 _textureOffset;

    protected override void PlayTweenForward(bool force)
    {
        if (_tween == null)
        {
            // The getter and setter go through materialForRendering, so the offset animated is
            // that material's. The start value is read from it when the tween begins, so the tween
            // moves from whatever offset the material already has.
            _tween = DOTween.To(() => _target.materialForRendering.mainTextureOffset,
                    textureOffset => _target.materialForRendering.mainTextureOffset = textureOffset, _textureOffset,
                    _tweenSettings.Duration)
                .SetAs(_tweenSettings);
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
            _tween = DOTween.To(() => _target.materialForRendering.mainTextureOffset,
                    textureOffset => _target.materialForRendering.mainTextureOffset = textureOffset, _textureOffset,
                    _tweenSettings.Duration)
                .SetAs(_tweenSettings);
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
