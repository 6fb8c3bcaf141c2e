// Stand-in for the Unity engine (UnityEngine): Rigidbody, colliders, Collision and Physics (no collision solving).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    /// <summary>A body that integrates its velocity and angular velocity into its Transform each fixed step.
    /// Forces are applied at the next step, like the engine; no gravity and no contacts are simulated.
    /// The mass (and the inertia about every axis) is 1.</summary>
    public class Rigidbody : Component
    {
        const float Mass = 1f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        [NonSerialized] Vector3 _v, _w, _dv, _accel, _dw, _angAccel;

        public Vector3 velocity { get => _v; set => _v = value; }
        public Vector3 angularVelocity { get => _w; set => _w = value; }
        public Vector3 position => transform.position;
        public Quaternion rotation => transform.rotation;

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(force, mode, ref _accel, ref _dv);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(torque, mode, ref _angAccel, ref _dw);

        void Add(Vector3 f, ForceMode mode, ref Vector3 accel, ref Vector3 dv)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: accel += f / Mass; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: dv += f / Mass; break;
                default: dv += f; break;
            }
        }

        /// <summary>One fixed step, run by the engine after the FixedUpdate messages.</summary>
        internal void Step(float dt)
        {
            Vector3 dv = _dv + _accel * dt, dw = _dw + _angAccel * dt;
            _dv = _accel = _dw = _angAccel = Vector3.zero;
            if (isKinematic) return;
            _v = Freeze(_v + dv, 1);
            _w = Freeze(_w + dw, 8);
            if (_w.magnitude > maxAngularVelocity) _w = _w.normalized * Mathf.Max(0f, maxAngularVelocity);
            var t = transform;
            if (_v != Vector3.zero) t.position += _v * dt;
            float speed = _w.magnitude;
            if (speed > 0f) t.rotation = (Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, _w / speed) * t.rotation).normalized;
        }

        Vector3 Freeze(Vector3 v, int shift)
        {
            int c = (int)constraints;
            if ((c & shift * 2) != 0) v.x = 0f;
            if ((c & shift * 4) != 0) v.y = 0f;
            if ((c & shift * 8) != 0) v.z = 0f;
            return v;
        }
    }

    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }

    public struct ContactPoint { }

    /// <summary>A contact as the host reports it: one contact point.</summary>
    public class Collision
    {
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        internal static readonly HashSet<(GameObject, GameObject)> Touching = new HashSet<(GameObject, GameObject)>();

        static Physics()
        {
            Engine.Booting += () => { Touching.Clear(); _ignoredLayers.Clear(); };
        }

        static readonly HashSet<(int, int)> _ignoredLayers = new HashSet<(int, int)>();

        /// <summary>Recorded (and printed): contacts come from the host, which chooses what touches.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var pair = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore ? _ignoredLayers.Add(pair) : _ignoredLayers.Remove(pair))
                Debug.Log("Physics: layers " + layer1 + " and " + layer2 + (ignore ? " ignore each other" : " collide again"));
        }
    }
}
