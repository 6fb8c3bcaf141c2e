// Stand-in for the Unity engine (UnityEngine): Object, ScriptableObject and the serialization callback.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal int _boot = Engine.BootId;
        [NonSerialized] int _id = ++_nextId;
        static int _nextId;
        [NonSerialized] string _name = "";

        internal bool Dead => _destroyed || _boot != Engine.BootId;
        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => Dead ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object b ? this == b : o == null && Dead;
        public override int GetHashCode() => _id;

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Dead, bn = b is null || b.Dead;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.Dead;

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent);

        /// <summary>Destroys at the end of the frame (or after `t` scaled seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) Engine.DestroyLater(obj, t);
        }
        /// <summary>
        /// allowDestroyingAssets is ignored, so a prefab loaded through Resources is destroyed like
        /// any other object. Unity refuses to destroy an asset unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject._scene = Engine.DdolScene;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in Engine.SceneObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (var c in go._comps) if (type.IsInstanceOfType(c)) r.Add(c);
            }
            return r.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serial.Ensure(so);
            Engine.WakeAsset(so);
            return so;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
