// Stand-in for DOTween (DG.Tweening): the shortcut extensions on Transform, Graphic and Image that the game calls.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Linear(() => target.localScale, v => target.localScale = v, endValue, duration, target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Linear(() => target.localPosition, v => target.localPosition = v, endValue, duration, target);

        /// <summary>Moves only the local x; y and z keep whatever they are at each step.</summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) =>
            DOTween.Linear(() => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, target);

        /// <summary>
        /// Fast: to the Euler end by the shortest turn on each axis; FastBeyond360: through the full Euler
        /// difference (720 = two turns); World/LocalAxisAdd: the Euler end is added around world/local axes.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                Quaternion from = Quaternion.identity;
                return DOTween.Linear(() => { from = target.rotation; return Vector3.zero; },
                    v => target.rotation = mode == RotateMode.WorldAxisAdd ? Quaternion.Euler(v) * from : from * Quaternion.Euler(v),
                    endValue, duration, target);
            }
            var t = DOTween.Linear(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, target);
            if (mode == RotateMode.Fast)
                ((TweenerCore<Vector3>)t).adjust = (s, e) => new Vector3(s.x + Turn(e.x - s.x), s.y + Turn(e.y - s.y), s.z + Turn(e.z - s.z));
            return t;
        }

        static float Turn(float d) { d %= 360f; return d > 180f ? d - 360f : d < -180f ? d + 360f : d; }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            var t = DOTween.Punch(() => target.localScale, v => target.localScale = v, punch, duration, vibrato, elasticity);
            t.target = target;
            return t;
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration) =>
            DOTween.Make(() => target.color, c => target.color = c, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, null, target);

        /// <summary>The end fill is clamped to 0..1.</summary>
        public static Tweener DOFillAmount(this Image target, float endValue, float duration) =>
            DOTween.Linear(() => target.fillAmount, f => target.fillAmount = f, Mathf.Clamp01(endValue), duration, target);
    }
}
