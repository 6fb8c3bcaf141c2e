// Stand-in for DOTween (DG.Tweening): the Ease, LoopType and RotateMode enums and the easing functions the game names.
using System;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutQuad, InOutQuad }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    internal static class Eases
    {
        /// <summary>Eased progress for t in [0,1] (0 at the start, 1 at the end); Unset is DOTween's default OutQuad.</summary>
        internal static float Evaluate(Ease e, float t)
        {
            double x = t;
            return (float)(e switch
            {
                Ease.OutQuad or Ease.Unset => 1 - (1 - x) * (1 - x),
                Ease.InOutQuad => x < 0.5 ? 2 * x * x : 1 - 2 * (1 - x) * (1 - x),
                _ => x
            });
        }
    }
}
