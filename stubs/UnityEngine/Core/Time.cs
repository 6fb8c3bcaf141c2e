// Stand-in for the Unity engine (UnityEngine): Time on the simulated clock, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _unscaled;
        internal static float _dt, _udt;
        internal static bool _inFixed;
        public static float deltaTime => _inFixed ? fixedDeltaTime : _dt;
        public static float unscaledDeltaTime => _inFixed ? fixedDeltaTime : _udt;
        /// <summary>
        /// This reads the simulated unscaled clock in this stub, so it moves only as frames are
        /// simulated, unlike Unity, where it follows real wall-clock time.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaled;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            _time = _unscaled = 0; _dt = _udt = 0; _inFixed = false;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
        internal object Wait;
        internal int Frame;
        internal bool Done;
        internal void Stop() { Done = true; Engine.Coroutines.Remove(this); }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double _until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0) _until = Time._unscaled + waitTime;
                if (Time._unscaled + 1e-6 < _until) return true;
                _until = -1;
                return false;
            }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitWhile(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => _p();
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _p;
        public WaitUntil(Func<bool> predicate) { _p = predicate; }
        public override bool keepWaiting => !_p();
    }

    /// <summary>Work completing on a later frame; subclasses (scene loads, web requests) call Finish.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal Action<AsyncOperation> _step;
        float _progress;
        public bool isDone { get; private set; }
        public virtual float progress { get => isDone ? 1f : _progress; protected internal set => _progress = value; }
        public bool allowSceneActivation { get; set; } = true;

        public AsyncOperation() { Engine.Operations.Add(this); }
        /// <summary>Called once per frame until done.</summary>
        protected internal virtual void Step() => _step?.Invoke(this);
        protected internal void Finish()
        {
            if (isDone) return;
            isDone = true;
            Engine.Operations.Remove(this);
        }
    }
}
