/*
 * Serializable settings block, edited in the Inspector and shared by the tween components. An
 * implicit conversion turns it into DOTween TweenParams, so it can be passed straight to SetAs.
 * Duration and PlayOnEnable are read separately because the params carry neither.
 */
using DG.Tweening;
using UnityEngine;

[System.Serializable]
public class TweenSettings
{
    [Header("Loops Settings")]
    [Tooltip("Numbers of loop, -1 for infinite.")]
    [SerializeField] int _loops;
    [SerializeField] LoopType _loopType;

    [Header("Standard Settings")]
    [SerializeField] bool _playOnEnable;
    [SerializeField] bool _ignoreTimescale;
    [SerializeField] bool _autoKill;

    [SerializeField] bool _relative;
    [SerializeField] float _duration;
    [SerializeField] Ease _ease;


    public int Loops { get { return _loops; } }
    public LoopType LoopType { get { return _loopType; } }
    public bool PlayOnEnable { get { return _playOnEnable; } }
    public bool IgnoreTimescale { get { return _ignoreTimescale; } }
    public bool Relative { get { return _relative; } }
    public float Duration { get { return _duration; } }
    public Ease Ease { get { return _ease; } }
    public bool AutoKill { get { return _autoKill; } }

    /// <summary>
    /// IgnoreTimescale maps to SetUpdate's independent-update flag, so true makes the tween run on
    /// unscaled time.
    /// </summary>
    public static implicit operator TweenParams(TweenSettings settings)
    {
        return new TweenParams()
                    .SetLoops(settings._loops, settings._loopType)
                    .SetRelative(settings._relative)
                    .SetEase(settings._ease)
                    .SetAutoKill(settings._autoKill)
                    .SetUpdate(settings._ignoreTimescale);
    }
}
