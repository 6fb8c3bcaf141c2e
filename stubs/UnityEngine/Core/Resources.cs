// Stand-in for the Unity engine (UnityEngine): Resources.Load of JSON assets and prefabs, and the engine's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        static string _root = "Assets/Resources";
        static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> _blank = new Dictionary<(string, Type), Object>();

        internal static void Reset(string root)
        {
            _root = string.IsNullOrEmpty(root) ? "Assets/Resources" : root;
            _cache.Clear(); _blank.Clear();
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            var o = LoadAsset(path);
            if (o == null) return null;
            if (systemTypeInstance.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
            return null;
        }

        internal static Object LoadAsset(string path)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (_cache.TryGetValue(path, out var o)) return o ? o : null;
            // Each asset here is a JSON file at the path plus ".json" under the root given at
            // boot. Unity loads any asset type found under a Resources folder by the same
            // extensionless path.
            var file = Path.Combine(_root, path + ".json");
            if (!File.Exists(file)) return null;
            JObject j;
            try { j = JObject.Parse(File.ReadAllText(file)); }
            catch (Exception e) { Debug.LogError("Resources: cannot read " + file + ": " + e.Message); return null; }
            return Serial.ReadRoot(j, path, x => _cache[path] = x);
        }

        /// <summary>A blank stand-in for missing art (texture, material, sprite...), one per path and type.</summary>
        internal static Object Blank(string path, Type type)
        {
            if (_blank.TryGetValue((path, type), out var b) && b) return b;
            b = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
            b.name = Path.GetFileName(path);
            return _blank[(path, type)] = b;
        }
    }

    /// <summary>The engine's serialization: which fields are serialized, filling nulls, copying, reading JSON.</summary>
    internal static class Serial
    {
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly Stubs = typeof(Object).Assembly;
        static readonly Type[] Bases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(object), typeof(ValueType) };

        internal static FieldInfo[] Fields(Type t)
        {
            if (_fields.TryGetValue(t, out var r)) return r;
            var l = new List<FieldInfo>();
            for (var b = t; b != null && !Bases.Contains(b); b = b.BaseType)
                foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (b.Assembly == Stubs || f.IsPublic || f.IsDefined(typeof(SerializeField), true)) l.Add(f);
                }
            return _fields[t] = l.ToArray();
        }

        static bool IsEvent(Type t) => typeof(UnityEventBase).IsAssignableFrom(t);
        internal static bool IsPlainClass(Type t) => t.IsClass && !t.IsAbstract && !IsEvent(t) && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Assembly != typeof(object).Assembly && !(t.Namespace ?? "").StartsWith("System") && HasBlankCtor(t);
        static bool HasBlankCtor(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        static Type ListItem(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>After creation: no serialized event, [Serializable] class, array or List field stays null.</summary>
        internal static void Ensure(object o, int depth = 0)
        {
            if (o == null || depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var ft = f.FieldType;
                var v = f.GetValue(o);
                if (v == null)
                {
                    if (IsEvent(ft) && !ft.IsAbstract || IsPlainClass(ft)) v = Activator.CreateInstance(ft, true);
                    else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ListItem(ft) != null) v = Activator.CreateInstance(ft);
                    else continue;
                    f.SetValue(o, v);
                }
                if (IsPlainClass(v.GetType())) Ensure(v, depth + 1);
                else if (v is IList list && !(v is string)) foreach (var e in list) if (e != null && IsPlainClass(e.GetType())) Ensure(e, depth + 1);
            }
        }

        internal static void AfterLoad(object o)
        {
            if (o is ISerializationCallbackReceiver r)
                try { r.OnAfterDeserialize(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---------- copying (Instantiate) ----------
        static readonly object Skip = new object();

        internal static void CopyFields(object src, object dst, Dictionary<object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = Copy(f.GetValue(src), f.FieldType, map, 0);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object Copy(object v, Type ft, Dictionary<object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (depth > 7) return Skip;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), t.GetElementType(), map, depth + 1); r.SetValue(e == Skip ? null : e, i); }
                return r;
            }
            if (ListItem(t) is Type it)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = Copy(e, it, map, depth + 1); r.Add(c == Skip ? null : c); }
                return r;
            }
            if (v is UnityEventBase ev) return ev.CloneFor(x => map.TryGetValue(x, out var m) ? m : x);
            if (IsPlainClass(t))
            {
                var r = Activator.CreateInstance(t, true);
                CopyFields(v, r, map);
                AfterLoad(r);
                return r;
            }
            return Skip;
        }

        // ---------- reading JSON ----------
        static Dictionary<string, Type> _types;
        static int _asmCount;

        internal static Type FindType(string name)
        {
            if (name == null) return null;
            var asms = Engine.GameAssemblies().Prepend(Stubs).Distinct().ToList();
            if (_types == null || !_types.ContainsKey(name) && asms.Count != _asmCount)
            {
                _types = new Dictionary<string, Type>();
                _asmCount = asms.Count;
                foreach (var a in asms)
                    foreach (var t in Engine.AllTypes(a))
                    {
                        if (t.FullName != null) _types.TryAdd(t.FullName, t);
                        if (!t.IsNested || t.IsNestedPublic) _types.TryAdd(t.Name, t);
                    }
            }
            return _types.TryGetValue(name, out var r) ? r : null;
        }

        internal static Object ReadRoot(JObject j, string path, Action<Object> cache)
        {
            string name = Path.GetFileName(path);
            if (j["components"] == null && j["children"] == null && j["$type"] != null)
                return ReadAsset(j, name, null, cache);
            var fills = new List<(object, JObject)>();
            bool mk = Engine.MakingTemplate;
            GameObject root;
            Engine.MakingTemplate = true;
            try { root = Build(j, name, fills); }
            finally { Engine.MakingTemplate = mk; }
            cache(root);
            foreach (var (c, cj) in fills) { Fill(c, cj, root); AfterLoad(c); }
            return root;
        }

        static Object ReadAsset(JObject j, string name, GameObject ctx, Action<Object> cache)
        {
            var t = FindType((string)j["$type"]);
            if (t == null || !typeof(Object).IsAssignableFrom(t) || t.IsAbstract) { Debug.LogError("Resources: unknown asset type " + j["$type"] + " in " + name); return null; }
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = (string)j["name"] ?? name;
            cache?.Invoke(o);
            Fill(o, j, ctx);
            Ensure(o);
            AfterLoad(o);
            if (o is ScriptableObject so) Engine.WakeAsset(so);
            return o;
        }

        static GameObject Build(JObject j, string name, List<(object, JObject)> fills)
        {
            var go = new GameObject((string)j["name"] ?? name);
            go._active = (bool?)j["active"] ?? true;
            if (j["tag"] != null) go.tag = (string)j["tag"];
            var used = new HashSet<Component>();
            foreach (JObject cj in (JArray)j["components"] ?? new JArray())
            {
                var t = FindType((string)cj["$type"]);
                if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogError("Resources: unknown component type " + cj["$type"] + " on " + go.name); continue; }
                var c = go._comps.FirstOrDefault(x => x.GetType() == t && !used.Contains(x)) ?? go.AddComponent(t);
                used.Add(c);
                fills.Add((c, cj));
            }
            foreach (JObject ch in (JArray)j["children"] ?? new JArray())
            {
                var cg = Build(ch, "GameObject", fills);
                cg._transform._parent = go._transform;
                go._transform._children.Add(cg._transform);
            }
            return go;
        }

        internal static void Fill(object target, JObject j, GameObject ctx)
        {
            var t = target.GetType();
            var fields = Fields(t);
            foreach (var p in j.Properties())
            {
                if (p.Name.StartsWith("$")) continue;
                var f = fields.FirstOrDefault(x => x.Name == p.Name);
                if (f != null) { f.SetValue(target, Read(p.Value, f.FieldType, ctx)); continue; }
                var pr = t.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (pr != null && pr.CanWrite && pr.DeclaringType.Assembly == Stubs) { pr.SetValue(target, Read(p.Value, pr.PropertyType, ctx)); continue; }
                // A key with no matching field or writable stub property logs a warning here,
                // whereas Unity's serializer drops data for fields that no longer exist without
                // any message.
                Debug.LogWarning("Resources: " + t.Name + " has no serialized field '" + p.Name + "'");
            }
        }

        internal static object Read(JToken v, Type ft, GameObject ctx)
        {
            if (v == null || v.Type == JTokenType.Null) return ft.IsValueType ? Activator.CreateInstance(ft) : null;
            if (typeof(Object).IsAssignableFrom(ft)) return ReadRef(v, ft, ctx);
            if (ft.IsEnum) return v.Type == JTokenType.String ? Enum.Parse(ft, (string)v, true) : Enum.ToObject(ft, (long)v);
            if (IsEvent(ft) && v is JArray calls)
            {
                // The listeners the editor saved: [{"target": "#path", "type": component type, "method": name}].
                var ev = (UnityEventBase)Activator.CreateInstance(ft, true);
                foreach (var c in calls) ev.AddPersistentListener(ReadRef(c["target"], FindType((string)c["type"]) ?? typeof(GameObject), ctx), (string)c["method"]);
                return ev;
            }
            if (ft.IsArray && v is JArray ja)
            {
                var et = ft.GetElementType();
                var r = Array.CreateInstance(et, ja.Count);
                for (int i = 0; i < ja.Count; i++) r.SetValue(Read(ja[i], et, ctx), i);
                return r;
            }
            if (ListItem(ft) is Type it && v is JArray jl)
            {
                var r = (IList)Activator.CreateInstance(ft);
                foreach (var e in jl) r.Add(Read(e, it, ctx));
                return r;
            }
            if (v is JObject jo && !ft.IsPrimitive && ft != typeof(string))
            {
                var t = jo["$type"] != null ? FindType((string)jo["$type"]) ?? ft : ft;
                bool plain = HasBlankCtor(t);
                // Like the engine, a [Serializable] class without a parameterless constructor is
                // made without running one and then filled.
                if (plain || t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract)
                {
                    var o = plain || t.IsValueType ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                    Fill(o, jo, ctx);
                    if (!t.IsValueType) { Ensure(o); AfterLoad(o); }
                    return o;
                }
            }
            try { return v.ToObject(ft); }
            catch (Exception e) { Debug.LogWarning("Resources: cannot read " + v + " as " + ft.Name + ": " + e.Message); return ft.IsValueType ? Activator.CreateInstance(ft) : null; }
        }

        static Object ReadRef(JToken v, Type ft, GameObject ctx)
        {
            if (v is JObject jo) return jo["components"] != null ? null : ReadAsset(jo, ft.Name, ctx, null);
            var s = (string)v;
            if (string.IsNullOrEmpty(s)) return null;
            Object o;
            if (s.StartsWith("#"))
            {
                var tr = ctx == null ? null : s == "#" ? ctx.transform : ctx.transform.Find(s.Substring(1));
                if (tr == null) { Debug.LogWarning("Resources: no object at " + s + " in " + ctx?.name); return null; }
                o = tr.gameObject;
            }
            else
            {
                o = Resources.LoadAsset(s);
                if (o == null)
                {
                    if (typeof(Component).IsAssignableFrom(ft) || ft == typeof(GameObject) || ft.IsAbstract || ft == typeof(Object))
                    { Debug.LogWarning("Resources: missing " + ft.Name + " at " + s); return null; }
                    // A reference to missing art yields a blank object named after the path,
                    // shared per path and type. In Unity, a reference to a missing asset compares
                    // equal to null.
                    return Resources.Blank(s, ft);
                }
            }
            if (ft.IsInstanceOfType(o)) return o;
            if (o is GameObject g && typeof(Component).IsAssignableFrom(ft)) return g.GetComponent(ft);
            Debug.LogWarning("Resources: " + s + " is not a " + ft.Name);
            return null;
        }
    }
}
