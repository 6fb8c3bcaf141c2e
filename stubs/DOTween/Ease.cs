// Stand-in for DOTween (DG.Tweening): the Ease, LoopType and RotateMode enums and the easing functions.
using System;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    internal static class Eases
    {
        const double Back = 1.70158, Pi = Math.PI;

        /// <summary>Eased progress for t in [0,1] (0 at the start, 1 at the end).</summary>
        internal static float Evaluate(Ease e, float t)
        {
            double x = t;
            switch (e)
            {
                case Ease.Linear: case Ease.Flash: return t;
                case Ease.InFlash: e = Ease.InQuad; break;
                case Ease.OutFlash: e = Ease.OutQuad; break;
                case Ease.InOutFlash: e = Ease.InOutQuad; break;
                case Ease.Unset: case Ease.INTERNAL_Zero: case Ease.INTERNAL_Custom: e = Ease.OutQuad; break;
            }
            if (e >= Ease.InQuad && e <= Ease.InOutQuint)
            {
                int p = (e - Ease.InQuad) / 3 + 2, k = (e - Ease.InQuad) % 3;
                return (float)(k == 0 ? Math.Pow(x, p) : k == 1 ? 1 - Math.Pow(1 - x, p)
                    : x < 0.5 ? Math.Pow(2, p - 1) * Math.Pow(x, p) : 1 - Math.Pow(2 - 2 * x, p) / 2);
            }
            return (float)(e switch
            {
                Ease.InSine => 1 - Math.Cos(x * Pi / 2),
                Ease.OutSine => Math.Sin(x * Pi / 2),
                Ease.InOutSine => (1 - Math.Cos(Pi * x)) / 2,
                Ease.InExpo => x <= 0 ? 0 : Math.Pow(2, 10 * x - 10),
                Ease.OutExpo => x >= 1 ? 1 : 1 - Math.Pow(2, -10 * x),
                Ease.InOutExpo => x <= 0 ? 0 : x >= 1 ? 1 : x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, 10 - 20 * x)) / 2,
                Ease.InCirc => 1 - Math.Sqrt(Math.Max(0, 1 - x * x)),
                Ease.OutCirc => Math.Sqrt(Math.Max(0, 1 - (x - 1) * (x - 1))),
                Ease.InOutCirc => x < 0.5 ? (1 - Math.Sqrt(Math.Max(0, 1 - 4 * x * x))) / 2
                    : (Math.Sqrt(Math.Max(0, 1 - (2 - 2 * x) * (2 - 2 * x))) + 1) / 2,
                Ease.InElastic => x <= 0 ? 0 : x >= 1 ? 1 : -Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * 2 * Pi / 3),
                Ease.OutElastic => x <= 0 ? 0 : x >= 1 ? 1 : Math.Pow(2, -10 * x) * Math.Sin((10 * x - 0.75) * 2 * Pi / 3) + 1,
                Ease.InOutElastic => x <= 0 ? 0 : x >= 1 ? 1 : x < 0.5
                    ? -Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * 2 * Pi / 4.5) / 2
                    : Math.Pow(2, 10 - 20 * x) * Math.Sin((20 * x - 11.125) * 2 * Pi / 4.5) / 2 + 1,
                Ease.InBack => (Back + 1) * x * x * x - Back * x * x,
                Ease.OutBack => 1 + (Back + 1) * Math.Pow(x - 1, 3) + Back * Math.Pow(x - 1, 2),
                Ease.InOutBack => x < 0.5
                    ? 4 * x * x * ((Back * 1.525 + 1) * 2 * x - Back * 1.525) / 2
                    : (Math.Pow(2 * x - 2, 2) * ((Back * 1.525 + 1) * (2 * x - 2) + Back * 1.525) + 2) / 2,
                Ease.InBounce => 1 - Bounce(1 - x),
                Ease.OutBounce => Bounce(x),
                Ease.InOutBounce => x < 0.5 ? (1 - Bounce(1 - 2 * x)) / 2 : (1 + Bounce(2 * x - 1)) / 2,
                _ => x
            });
        }

        static double Bounce(double x)
        {
            const double n = 7.5625, d = 2.75;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) { x -= 1.5 / d; return n * x * x + 0.75; }
            if (x < 2.5 / d) { x -= 2.25 / d; return n * x * x + 0.9375; }
            x -= 2.625 / d; return n * x * x + 0.984375;
        }
    }
}
