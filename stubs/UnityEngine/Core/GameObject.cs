// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> _comps = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _active = true, _template;
        [NonSerialized] internal int _scene;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _template = Engine.MakingTemplate;
            _scene = _template ? 0 : Engine.SceneForNew;
            _transform = new Transform { _go = this };
            _comps.Add(_transform);
            if (!_template) Engine.Objects.Add(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        /// <summary>
        /// Any string is accepted as a tag, while Unity throws when a tag that is not defined in
        /// the Tag Manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) => tag == t;
        public Scene scene => new Scene(_transform.root.gameObject._scene);
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform._parent == null || _transform._parent._go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            bool now = activeInHierarchy;
            if (was && !now) Engine.Sleep(this);
            else if (!was && now) Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform.GetType() == type ? _transform : Transform.Replace(this, type);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            _comps.Add(c);
            Serial.Ensure(c);
            Engine.WakeComponent(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in _comps) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) => _comps.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => _comps.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => Down(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Down(includeInactive).OfType<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => Up(includeInactive).OfType<T>().FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => Up(includeInactive).OfType<T>().ToArray();

        IEnumerable<Component> Down(bool inactive)
        {
            if (!inactive && !activeInHierarchy) yield break;
            foreach (var c in _comps.ToArray()) yield return c;
            foreach (var ch in _transform._children.ToArray())
                foreach (var c in ch._go.Down(inactive)) yield return c;
        }
        IEnumerable<Component> Up(bool inactive)
        {
            for (var t = _transform; t != null; t = t._parent)
                if (inactive || t._go.activeInHierarchy)
                    foreach (var c in t._go._comps.ToArray()) yield return c;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        [NonSerialized] internal bool _awoken, _onEnabled, _started;

        public GameObject gameObject => _go;
        public Transform transform => _go?._transform;
        public override string name { get => _go?.name; set { if (_go != null) _go.name = value; } }
        public string tag { get => _go.tag; set => _go.tag = value; }
        public bool CompareTag(string t) => _go.CompareTag(t);

        public T GetComponent<T>() => _go.GetComponent<T>();
        public Component GetComponent(Type type) => _go.GetComponent(type);
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => _go.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set { if (_enabled == value) return; _enabled = value; Engine.EnabledChanged(this); }
        }
        public bool isActiveAndEnabled => _enabled && _go != null && _go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }
}
