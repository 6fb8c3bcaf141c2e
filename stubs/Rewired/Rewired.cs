// Stand-in for Rewired (input manager): player 0 with a custom controller tagged "touch-controller"; element id = action id.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public enum AxisRange { Full, Positive, Negative }

    /// <summary>Digital axis and button timing settings (the input manager's input behaviour 0).</summary>
    public class InputBehavior
    {
        public float digitalAxisGravity = 3f;
        public float digitalAxisSensitivity = 3f;
        public float buttonDoublePressSpeed = 0.3f;
    }

    public abstract class Controller
    {
        public string tag;
    }

    /// <summary>A controller whose element values are written by code; element id N feeds action id N.</summary>
    public class CustomController : Controller
    {
        internal readonly Dictionary<int, float> Axes = new Dictionary<int, float>();
        internal readonly Dictionary<int, bool> Buttons = new Dictionary<int, bool>();

        public void SetAxisValueById(int elementId, float value) { Axes[elementId] = value; }
        public void SetButtonValueById(int elementId, bool value) { Buttons[elementId] = value; }
    }

    public class Player
    {
        class Act { public float Value, Digital, LastDown = float.NegativeInfinity; public bool Pos, Neg, PrevPos, DoubleDown; }

        readonly Dictionary<int, Act> _acts = new Dictionary<int, Act>();
        public int id;
        public readonly ControllerHelper controllers = new ControllerHelper();

        public class ControllerHelper
        {
            internal readonly List<Controller> All = new List<Controller>();
            public T GetControllerWithTag<T>(string tag) where T : Controller
                => All.OfType<T>().FirstOrDefault(c => c.tag == tag);
        }

        internal Player(int id) { this.id = id; }

        Act A(int actionId) => _acts.TryGetValue(actionId, out var a) ? a : new Act();

        public float GetAxis(int actionId) => A(actionId).Value;
        public bool GetButton(int actionId) => A(actionId).Pos;
        public bool GetNegativeButton(int actionId) => A(actionId).Neg;
        public bool GetButtonDown(int actionId) { var a = A(actionId); return a.Pos && !a.PrevPos; }
        public bool GetButtonDoublePressDown(int actionId) => A(actionId).DoubleDown;

        /// <summary>One input update: combines the controllers' elements into action states.</summary>
        internal void Update(float dt, float now, InputBehavior b)
        {
            var ids = new HashSet<int>(_acts.Keys);
            foreach (var c in controllers.All.OfType<CustomController>())
            { ids.UnionWith(c.Axes.Keys); ids.UnionWith(c.Buttons.Keys); }
            foreach (int i in ids)
            {
                if (!_acts.TryGetValue(i, out var a)) _acts[i] = a = new Act();
                float analog = 0f; bool pressed = false;
                foreach (var c in controllers.All.OfType<CustomController>())
                {
                    if (c.Axes.TryGetValue(i, out float v) && Math.Abs(v) > Math.Abs(analog)) analog = v;
                    if (c.Buttons.TryGetValue(i, out bool p)) pressed |= p;
                }
                // A digital (button) axis moves toward its target by sensitivity and falls back by gravity.
                float target = pressed ? 1f : 0f;
                a.Digital = a.Digital < target ? Math.Min(target, a.Digital + b.digitalAxisSensitivity * dt)
                                               : Math.Max(target, a.Digital - b.digitalAxisGravity * dt);
                a.Value = Math.Abs(analog) >= a.Digital ? analog : a.Digital;
                a.PrevPos = a.Pos;
                a.Pos = pressed || analog > 0f; // a released button is up even while its axis value falls back
                a.Neg = analog < 0f;
                a.DoubleDown = false;
                if (a.Pos && !a.PrevPos)
                {
                    a.DoubleDown = now - a.LastDown <= b.buttonDoublePressSpeed;
                    a.LastDown = a.DoubleDown ? float.NegativeInfinity : now;
                }
            }
        }
    }

    public static class ReInput
    {
        public class PlayerHelper
        {
            internal readonly List<Player> All = new List<Player>();
            public Player GetPlayer(int playerId) => All.FirstOrDefault(p => p.id == playerId);
        }
        public class MappingHelper
        {
            internal InputBehavior Behavior = new InputBehavior();
            /// <summary>
            /// Both arguments are ignored and every call returns the one shared behaviour that each
            /// update reads, whereas Rewired looks the behaviour up by player and behaviour id.
            /// </summary>
            public InputBehavior GetInputBehavior(int playerId, int behaviorId) => Behavior;
        }
        public class TimeHelper
        {
            public float unscaledDeltaTime { get; internal set; }
        }

        public static PlayerHelper players { get; private set; }
        public static MappingHelper mapping { get; private set; }
        public static TimeHelper time { get; private set; }

        /// <summary>Raised once per frame before the action states are computed: controllers write their elements here.</summary>
        public static event Action InputSourceUpdateEvent;
        static float _now;

        static ReInput()
        {
            Reset();
            Engine.Booting += Reset;
            Engine.InputUpdate += Update;
        }

        static void Reset()
        {
            InputSourceUpdateEvent = null;
            players = new PlayerHelper();
            mapping = new MappingHelper();
            time = new TimeHelper();
            _now = 0f;
            var p = new Player(0);
            p.controllers.All.Add(new CustomController { tag = "touch-controller" });
            players.All.Add(p);
        }

        static void Update()
        {
            float dt = Time.unscaledDeltaTime;
            time.unscaledDeltaTime = dt;
            _now += dt;
            InputSourceUpdateEvent?.Invoke();
            foreach (var p in players.All) p.Update(dt, _now, mapping.Behavior);
        }
    }
}
