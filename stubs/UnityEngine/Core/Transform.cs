// Stand-in for the Unity engine (UnityEngine): Transform, the hierarchy and local/world placement.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 _localPosition, _localScale = Vector3.one;
        Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();

        public virtual Vector3 localPosition { get => _localPosition; set { _localPosition = value; Changed(); } }
        public virtual Quaternion localRotation { get => _localRotation; set { _localRotation = value; Changed(); } }
        public virtual Vector3 localScale { get => _localScale; set { _localScale = value; Changed(); } }

        public virtual Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) => Vector3.Scale(Inv(lossyScale), Quaternion.Inverse(rotation) * (p - position));
        static Vector3 Inv(Vector3 s) => new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);

        /// <summary>Called after the local placement or the parent changed (RectTransform recomputes here).</summary>
        protected virtual void Changed() { }

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p is not null && p.Dead) p = null;
            if (ReferenceEquals(p, _parent)) return;
            for (var a = p; a != null; a = a._parent)
                if (a == this) { Debug.LogError("Cannot parent a Transform under itself: " + name); return; }
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            bool was = _go.activeInHierarchy;
            int scene = root._go._scene;
            _parent?._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this); else _go._scene = scene;
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                localScale = p == null ? ws : Vector3.Scale(ws, Inv(p.lossyScale));
            }
            Changed();
            bool now = _go.activeInHierarchy;
            if (was && !now) Engine.Sleep(_go);
            else if (!was && now) Engine.Wake(_go);
            Engine.Broadcast(_go, "OnTransformParentChanged");
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t._children) if (c._go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string path) => Find(path);

        public void SetSiblingIndex(int index)
        {
            // A root object's order never changes in this stub, unlike Unity, where this reorders
            // the scene's root objects.
            if (_parent == null) return;
            var l = _parent._children;
            l.Remove(this);
            l.Insert(Math.Clamp(index, 0, l.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// Enumeration walks a copy taken when it starts, so children added or removed during the
        /// loop are not seen, unlike Unity, whose enumerator reads children by index as it goes.
        /// </summary>
        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        /// <summary>AddComponent of a Transform subclass (RectTransform): the new one takes the old one's place.</summary>
        internal static Transform Replace(GameObject go, Type type)
        {
            var old = go._transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t._go = go;
            t._localPosition = old._localPosition; t._localRotation = old._localRotation; t._localScale = old._localScale;
            t._parent = old._parent; t._children = old._children;
            foreach (var ch in t._children) ch._parent = t;
            if (t._parent != null) t._parent._children[t._parent._children.IndexOf(old)] = t;
            go._comps[0] = t; go._transform = t;
            old._destroyed = true;
            Serial.Ensure(t);
            t._awoken = old._awoken; t._onEnabled = old._onEnabled;
            t.Changed();
            return t;
        }
    }
}
