/*
 * Base for components that animate a target with one DOTween tween held in _tween and built lazily
 * by the subclass. The subclass creates it on the first play call and reuses it afterwards.
 * Enabling can start it forward with force, and destroying the object kills it.
 */
using DG.Tweening;
using UnityEngine;

public abstract class BaseTween : MonoBehaviour
{
    [SerializeField] protected TweenSettings _tweenSettings;

    protected Tween _tween;

    private void OnDestroy()
    {
        if (_tween == null)
            return;
        _tween.Kill();
        _tween = null;
    }

    protected virtual void OnEnable()
    {
        if (_tweenSettings.PlayOnEnable)
        {
            PlayTweenForward(true);
        }
    }

    protected abstract void PlayTweenForward(bool force);

    protected abstract void PlayTweenBackwards(bool force);

    /// <summary>
    /// Public calls pass force false, so they are ignored while the tween is still running.
    /// </summary>
    public void PlayTweenForward()
    {
        PlayTweenForward(false);
    }

    public void PlayTweenBackwards()
    {
        PlayTweenBackwards(false);
    }

    public void TogglePause()
    {
        if (_tween == null)
            return;
        _tween.TogglePause();
    }
}
