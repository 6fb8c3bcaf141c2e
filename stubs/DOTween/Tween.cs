// Stand-in for DOTween (DG.Tweening): tweens, tweeners, sequences, settings and their per-frame update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    /// <summary>Creates tweens and advances every live one on the engine's tween update.</summary>
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                Engine.TweenUpdate -= Update; Engine.TweenUpdate += Update;
                Engine.Booting -= Clear; Engine.Booting += Clear;
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);

        static void Clear()
        {
            foreach (var t in tweens) t.active = t.playing = false;
            tweens.Clear();
            Engine.TweenUpdate -= Update;
            hooked = false;
        }

        static void Update()
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.active || !t.playing) continue;
                // Safe mode: a tween whose target was destroyed, or whose setter throws, is killed.
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                try { t.Tick(t.independent ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); t.Kill(); }
            }
        }

        public static Sequence Sequence() { var s = new Sequence(); Add(s); return s; }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Linear(getter, setter, endValue, duration);

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Linear(getter, setter, endValue, duration);

        /// <summary>A tween moving straight from the start value to the end value (relative: start plus end).</summary>
        internal static Tweener Linear(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, object target = null) =>
            Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, null, target);

        internal static Tweener Linear(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target = null) =>
            Make(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b, null, target);

        /// <summary>
        /// Shakes the value along direction and back to its start: about vibrato swings per second, each
        /// weaker than the last; the swings opposite the direction are scaled by elasticity (0..1).
        /// </summary>
        public static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1)
        {
            int n = Math.Max(2, (int)Math.Round(vibrato * duration));
            float el = Mathf.Clamp01(elasticity);
            return Make(getter, setter, direction, duration, (a, b, t) =>
            {
                t -= (float)Math.Floor(t);
                float p = t * n; int k = (int)p;
                return a + direction * ((float)Math.Sin((p - k) * Math.PI) * (1 - t) * (k % 2 == 0 ? 1 : -el));
            }, (a, b) => a);
        }

        internal static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add, Func<T, T, T> adjust = null, object target = null)
        {
            var t = new TweenerCore<T>(getter, setter, endValue, lerp, add) { duration = duration, adjust = adjust, target = target };
            Add(t);
            return t;
        }
    }

    /// <summary>
    /// A timed animation. Its full position runs 0..duration*loops (forever with loops -1); the value it
    /// shows is the eased position inside the current loop, mirrored on odd Yoyo loops.
    /// </summary>
    public abstract class Tween
    {
        internal float duration, delay, delayLeft, elapsed, local;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, autoKill = true, independent, backwards, playing = true, active = true;
        internal bool started, startFired, done, nested;
        internal TweenCallback onStart, onComplete;
        internal object target;

        internal float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
        internal abstract void Startup();
        /// <summary>Shows the move from loop-local time a to b (silent: no callbacks).</summary>
        internal abstract void Render(float a, float b, int loop, bool silent);

        internal void Tick(float dt)
        {
            if (!backwards && delayLeft > 0)
            {
                delayLeft -= dt;
                if (delayLeft > 0) return;
                dt = -delayLeft; delayLeft = 0;
            }
            Goto(elapsed + (backwards ? -dt : dt), false);
            if (backwards && elapsed <= 0) playing = false;
            else if (done && autoKill && !nested) Kill();
        }

        internal void Goto(float p, bool silent)
        {
            if (!started) { started = true; Startup(); }
            if (!startFired && !silent) { startFired = true; onStart?.Invoke(); }
            p = Math.Clamp(p, 0, Full);
            float d = duration;
            if (d <= 0) { Render(0, 0, 0, silent); elapsed = p; }
            else while (elapsed != p)
            {
                bool fwd = p > elapsed;
                int li = (int)Math.Floor(elapsed / d);
                while (li * d > elapsed) li--;
                while ((li + 1) * d <= elapsed) li++;
                if (!fwd && li * d == elapsed) li--;
                float s = li * d, next = fwd ? Math.Min(p, (li + 1) * d) : Math.Max(p, s);
                float a = elapsed - s, b = next - s;
                if (loopType == LoopType.Yoyo && li % 2 == 1) { a = d - a; b = d - b; }
                if (a != local) Render(local, a, li, true); // a Restart loop jumps back to its start
                Render(a, b, li, silent);
                local = b; elapsed = next;
            }
            bool was = done;
            done = loops >= 0 && elapsed >= Full;
            if (done && !was) { playing = false; if (!silent) onComplete?.Invoke(); }
        }

        internal void DoPlay() { if (active) playing = backwards ? elapsed > 0 : !done; }

        public void PlayForward() { backwards = false; DoPlay(); }

        public void PlayBackwards() { backwards = true; DoPlay(); }

        public void TogglePause() { if (playing) playing = false; else DoPlay(); }

        /// <summary>Back to the start values (captured once) and playing forward again.</summary>
        public void Restart(bool includeDelay = true)
        {
            if (!active) return;
            backwards = false;
            Goto(0, true);
            delayLeft = includeDelay ? delay : 0;
            playing = true;
        }

        /// <summary>Plays backwards to the start from the same point of the first loop, skipping any delay.</summary>
        public void SmoothRewind()
        {
            if (!active) return;
            delayLeft = 0;
            // Past the first loop, rewinding restarts from the matching point inside the first
            // loop, for every loop type. DOTween's SmoothRewind instead keeps the elapsed loops of
            // Incremental tweens.
            if (elapsed > duration) elapsed = local;
            done = false;
            PlayBackwards();
        }

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete && loops >= 0) { delayLeft = 0; Goto(Full, false); }
            active = playing = false;
            DOTween.Remove(this);
        }

        public bool IsActive() => active;
        public bool IsPlaying() => active && playing;
        public bool IsComplete() => active && done;
    }

    public abstract class Tweener : Tween { }

    internal sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        internal Func<T, T, T> adjust;
        readonly T endValue;
        T start, end;

        internal TweenerCore(DOGetter<T> g, DOSetter<T> s, T e, Func<T, T, float, T> l, Func<T, T, T> a)
        { getter = g; setter = s; endValue = e; lerp = l; add = a; }

        internal override void Startup()
        {
            start = getter();
            end = relative ? add(start, endValue) : adjust != null ? adjust(start, endValue) : endValue;
        }

        internal override void Render(float a, float b, int loop, bool silent) =>
            setter(lerp(start, end, (loopType == LoopType.Incremental ? loop : 0) + Eases.Evaluate(ease, duration > 0 ? b / duration : 1)));
    }

    /// <summary>Tweens and callbacks placed on one timeline; its ease (Linear by default) warps the whole timeline.</summary>
    public sealed class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            t.nested = true; t.playing = false;
            items.Add((duration + t.delay, t, null));
            duration += t.delay + t.Full;
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        public Sequence AppendCallback(TweenCallback callback) { items.Add((duration, null, callback)); return this; }

        internal override void Startup() { }

        internal override void Render(float a, float b, int loop, bool silent)
        {
            float d = duration;
            if (d > 0)
            {
                a = Math.Clamp(Eases.Evaluate(ease, a / d) * d, 0, d);
                b = Math.Clamp(Eases.Evaluate(ease, b / d) * d, 0, d);
            }
            bool fwd = b >= a;
            for (int k = 0; k < items.Count; k++)
            {
                var (at, tw, cb) = items[fwd ? k : items.Count - 1 - k];
                if (tw != null)
                {
                    float ct = Math.Clamp(b - at, 0, tw.Full);
                    if (tw.started || ct > 0) tw.Goto(ct, silent);
                }
                else if (!silent && (fwd ? (at > a || at == 0 && a == 0) && at <= b : at < a && at >= b)) cb?.Invoke();
            }
        }
    }

    /// <summary>Settings kept apart and applied to a tween with SetAs.</summary>
    public class TweenParams
    {
        internal int loops = 1;
        internal LoopType loopType;
        internal bool relative, autoKill = true, independent;
        internal Ease ease = Ease.Unset;

        public TweenParams SetLoops(int loops, LoopType loopType = LoopType.Restart) { this.loops = loops; this.loopType = loopType; return this; }
        public TweenParams SetRelative(bool isRelative = true) { relative = isRelative; return this; }
        public TweenParams SetEase(Ease ease) { this.ease = ease; return this; }
        public TweenParams SetAutoKill(bool autoKillOnCompletion = true) { autoKill = autoKillOnCompletion; return this; }
        public TweenParams SetUpdate(bool isIndependentUpdate) { independent = isIndependentUpdate; return this; }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>0 loops counts as 1, anything below -1 as -1 (infinite).</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        { t.loops = loops == 0 ? 1 : Math.Max(loops, -1); t.loopType = loopType; return t; }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = t.delayLeft = delay; return t; }
        /// <summary>True: advanced by unscaled time, so it runs while Time.timeScale is 0.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independent = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween { t.DoPlay(); return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }

        /// <summary>Copies loops, relative, auto-kill, update mode and (unless Unset) the ease.</summary>
        public static T SetAs<T>(this T t, TweenParams p) where T : Tween
        {
            t.SetLoops(p.loops, p.loopType);
            t.relative = p.relative; t.autoKill = p.autoKill; t.independent = p.independent;
            if (p.ease != Ease.Unset) t.ease = p.ease;
            return t;
        }
    }
}
