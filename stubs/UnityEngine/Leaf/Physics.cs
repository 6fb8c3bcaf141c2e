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
    /// The inertia about every axis is taken as the mass.</summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public float maxAngularVelocity = 7f;
        public Vector3 centerOfMass;
        [NonSerialized] Vector3 _v, _w, _dv, _accel, _dw, _angAccel;

        public Vector3 velocity { get => _v; set => _v = value; }
        public Vector3 angularVelocity { get => _w; set => _w = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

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
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: accel += f / m; break;
                case ForceMode.Acceleration: accel += f; break;
                case ForceMode.Impulse: dv += f / m; break;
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
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }

    public struct ContactPoint
    {
        public Vector3 point, normal;
        public Collider thisCollider, otherCollider;
    }

    /// <summary>A contact as the host reports it: the other object, its collider and body, one contact point.</summary>
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : gameObject.GetComponentInParent<Rigidbody>();
        public Transform transform => gameObject.transform;
        public ContactPoint[] contacts { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        static readonly HashSet<(int, int)> _ignored = new HashSet<(int, int)>();
        internal static readonly HashSet<(GameObject, GameObject)> Touching = new HashSet<(GameObject, GameObject)>();
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static Physics()
        {
            Engine.Booting += () => { _ignored.Clear(); Touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); };
        }

        static (int, int) Pair(int a, int b) => a < b ? (a, b) : (b, a);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) _ignored.Add(Pair(layer1, layer2)); else _ignored.Remove(Pair(layer1, layer2));
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => _ignored.Contains(Pair(layer1, layer2));
    }
}
