// Stand-in for the Unity engine (UnityEngine): the player loop, messages, destruction, coroutines, and the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static int BootId = 1;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> Operations = new List<AsyncOperation>();
        static readonly List<(Object obj, double at)> _destroy = new List<(Object, double)>();
        internal static bool MakingTemplate;
        internal static int Hold;
        internal const int DdolScene = -1;
        internal static int SceneForNew => SceneManager.NewObjectScene;
        static double _fixedAcc;
        static int _fixedSteps;

        public static event Action Booting;
        public static event Action InputUpdate;
        public static event Action TweenUpdate;
        /// <summary>Simulated seconds per frame.</summary>
        public static float FrameTime = 1f / 60f;

        public static void Boot(string resourcesRoot, string prefsFile, RuntimePlatform platform = RuntimePlatform.Android)
        {
            BootId++;
            Objects.Clear(); Coroutines.Clear(); Operations.Clear(); _destroy.Clear();
            MakingTemplate = false; Hold = 0; _fixedAcc = 0; _fixedSteps = 0;
            Time.Reset();
            SceneManager.Reset();
            Resources.Reset(resourcesRoot);
            Booting?.Invoke();
            PlayerPrefs.LoadFile(prefsFile);
            Application.platform = platform;
            RunInitializers(true);
        }

        public static void RegisterScene(int buildIndex, string name, Action build) => SceneManager.Register(buildIndex, name, build);

        public static void Frame()
        {
            Time.frameCount++;
            Time._udt = FrameTime;
            Time._dt = FrameTime * Time.timeScale;
            Time._unscaled += FrameTime;
            Time._time += Time._dt;
            Guard(InputUpdate);
            foreach (var op in Operations.ToArray()) { try { op.Step(); } catch (Exception e) { Debug.LogException(e); } }
            StartPending();
            _fixedAcc += Time._dt;
            float fdt = Time.fixedDeltaTime;
            // Nothing here caps how much scaled time one frame may feed to this loop, so a large
            // Time.timeScale runs as many fixed steps as that time covers. For example, FrameTime
            // 1/60, timeScale 10 and a fixedDeltaTime of 0.02 add about 0.167 s per frame, which
            // is eight steps. Unity clamps each frame's delta to Time.maximumDeltaTime, and that
            // limits the steps.
            while (fdt > 0 && _fixedAcc >= fdt - 1e-6)
            {
                _fixedAcc -= fdt;
                _fixedSteps++;
                Time._inFixed = true;
                try { SendAll("FixedUpdate"); StepBodies(fdt); RunCoroutines(1); }
                finally { Time._inFixed = false; }
            }
            StartPending();
            SendAll("Update");
            RunCoroutines(0);
            SendAll("LateUpdate");
            Guard(TweenUpdate);
            RunCoroutines(2);
            var due = _destroy.Where(d => d.at <= Time._time + 1e-9).ToList();
            foreach (var d in due) { _destroy.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>Physics integration of every active body, after the FixedUpdate messages.</summary>
        static void StepBodies(float dt)
        {
            foreach (var go in Objects.ToArray())
                if (!go.Dead && go.activeInHierarchy)
                    foreach (var body in go.GetComponents<Rigidbody>()) body.Step(dt);
        }

        /// <summary>Runs frames until the simulated (unscaled) clock moved `seconds`.</summary>
        public static void Advance(float seconds)
        {
            double end = Time._unscaled + seconds - 1e-6;
            while (Time._unscaled < end) Frame();
        }

        /// <summary>
        /// The game quits, as the engine does: every object gets OnDisable and OnDestroy (the scenes' objects before those kept
        /// across scenes, the last made first), then PlayerPrefs are written.
        /// </summary>
        public static void Quit()
        {
            // No OnApplicationQuit message is sent here, while Unity sends it to the scripts
            // before the objects are disabled and destroyed.
            foreach (var go in Objects.Where(g => g._transform._parent == null).Reverse().OrderBy(g => g._scene == DdolScene).ToArray()) DestroyNow(go);
            PlayerPrefs.Save();
        }

        /// <summary>First live scene object (active or not) with that name, or by path "A/B/C".</summary>
        public static GameObject Find(string name)
        {
            var all = Objects.ToArray();
            // Inactive objects match here, both by plain name and by the first part of a path.
            // Unity's GameObject.Find returns only active GameObjects.
            foreach (var g in all) if (!g.Dead && g.name == name) return g;
            int i = name.IndexOf('/');
            if (i < 0) return null;
            string first = name.Substring(0, i), rest = name.Substring(i + 1);
            foreach (var g in all)
                if (!g.Dead && g.name == first && g.transform.Find(rest) is Transform t) return t.gameObject;
            return null;
        }

        /// <summary>All live objects in loaded scenes (not prefab assets).</summary>
        public static IEnumerable<GameObject> SceneObjects => Objects.Where(g => !g.Dead).ToArray();

        static void Guard(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList()) { try { d(); } catch (Exception e) { Debug.LogException(e); } }
        }

        // ---------- messages ----------
        static readonly Dictionary<(Type, string), MethodInfo> _msgs = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Msg(Type t, string name)
        {
            if (_msgs.TryGetValue((t, name), out var m)) return m;
            for (var b = t; b != null && m == null && b != typeof(Object); b = b.BaseType)
                m = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition);
            return _msgs[(t, name)] = m;
        }

        /// <summary>Calls a message by name if the object declares it; exceptions are logged.</summary>
        internal static bool Call(object target, string name, object arg = null)
        {
            var m = Msg(target.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return false;
            try
            {
                var r = m.Invoke(target, ps.Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        /// <summary>Sends a one-argument message to the object's components, skipping disabled Behaviours.</summary>
        internal static void SendMessage(GameObject go, string method, object arg)
        {
            if (!go) return;
            foreach (var c in go._comps.ToArray())
                if (!c.Dead && (c is not Behaviour b || b._enabled)) Call(c, method, arg);
        }

        internal static void Broadcast(GameObject go, string method)
        {
            if (go._template) return;
            foreach (var c in go._comps.ToArray()) if (c._onEnabled && !c.Dead) Call(c, method);
            foreach (var t in go._transform._children.ToArray()) Broadcast(t._go, method);
        }

        static void SendAll(string name)
        {
            foreach (var go in Objects.ToArray())
            {
                if (go.Dead || !go.activeInHierarchy) continue;
                foreach (var c in go._comps.ToArray())
                    if (c._started && c._onEnabled && !c.Dead && (c is not Behaviour b || b._enabled) && Msg(c.GetType(), name) != null) Call(c, name);
            }
        }

        static void StartPending()
        {
            foreach (var go in Objects.ToArray())
            {
                if (go.Dead || !go.activeInHierarchy) continue;
                foreach (var c in go._comps.ToArray())
                    if (!c._started && c._onEnabled && !c.Dead) { c._started = true; Call(c, "Start"); }
            }
        }

        // ---------- activation ----------
        internal static void Wake(GameObject go)
        {
            if (go._template || Hold > 0 || go.Dead || !go.activeInHierarchy) return;
            foreach (var c in go._comps.ToArray()) WakeOne(c);
            foreach (var t in go._transform._children.ToArray()) Wake(t._go);
        }

        internal static void WakeComponent(Component c)
        {
            if (!c._go._template && Hold == 0) WakeOne(c);
        }

        static void WakeOne(Component c)
        {
            if (c.Dead || !c._go.activeInHierarchy) return;
            if (!c._awoken) { c._awoken = true; Call(c, "Awake"); }
            if (!c.Dead && (c is not Behaviour b || b._enabled)) Enable(c);
        }

        /// <summary>OnEnable once, while the object is active; OnDisable once, while enabled.</summary>
        static void Enable(Component c)
        {
            if (!c._onEnabled && c._go.activeInHierarchy) { c._onEnabled = true; Call(c, "OnEnable"); }
        }

        static void Disable(Component c)
        {
            if (c._onEnabled) { c._onEnabled = false; Call(c, "OnDisable"); }
        }

        internal static void WakeAsset(ScriptableObject so)
        {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        internal static void Sleep(GameObject go)
        {
            if (go._template) return;
            foreach (var c in go._comps.ToArray()) SleepOne(c);
            foreach (var t in go._transform._children.ToArray()) Sleep(t._go);
        }

        static void SleepOne(Component c)
        {
            Disable(c);
            if (c is MonoBehaviour) foreach (var co in Coroutines.Where(x => x.Owner == c).ToList()) co.Stop();
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b._go == null || b._go._template || !b._awoken) return;
            if (b._enabled) Enable(b); else Disable(b);
        }

        // ---------- destruction ----------
        internal static void DestroyLater(Object o, float t)
        {
            if (!_destroy.Any(d => ReferenceEquals(d.obj, o))) _destroy.Add((o, Time._time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.Dead) return;
            switch (o)
            {
                case GameObject go:
                    if (!go._template) Sleep(go);
                    Kill(go);
                    go._transform._parent?._children.Remove(go._transform);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the Transform component is not permitted: destroy the GameObject instead.");
                    break;
                case Component c:
                    if (!c._go._template) SleepOne(c);
                    if (c._awoken) Call(c, "OnDestroy");
                    c._destroyed = true;
                    c._go._comps.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so._destroyed = true;
                    break;
                default:
                    o._destroyed = true;
                    break;
            }
        }

        static void Kill(GameObject go)
        {
            foreach (var t in go._transform._children.ToArray()) Kill(t._go);
            foreach (var c in go._comps.ToArray())
            {
                if (c._awoken && !c.Dead) Call(c, "OnDestroy");
                c._destroyed = true;
            }
            go._destroyed = true;
            Objects.Remove(go);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner || !owner._go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { Owner = owner };
            co.Stack.Push(routine);
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            while (!co.Done)
            {
                var e = co.Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.Stop(); return; }
                if (co.Done) return;
                if (!more)
                {
                    co.Stack.Pop();
                    if (co.Stack.Count == 0) { co.Stop(); return; }
                    continue;
                }
                var y = e.Current;
                if (y is IEnumerator ie) { co.Stack.Push(ie); continue; }
                co.Wait = y;
                co.Frame = y is WaitForFixedUpdate ? _fixedSteps : Time.frameCount;
                return;
            }
        }

        static bool Ready(Coroutine co, int phase)
        {
            if (co.Wait is WaitForFixedUpdate) return phase == 1 && _fixedSteps > co.Frame;
            if (phase != 0) return false;
            switch (co.Wait)
            {
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount > co.Frame;
            }
        }

        static void RunCoroutines(int phase)
        {
            foreach (var co in Coroutines.ToArray())
            {
                if (co.Done) continue;
                if (!co.Owner || !co.Owner._go.activeInHierarchy) { co.Stop(); continue; }
                if (Ready(co, phase)) Step(co);
            }
        }

        // ---------- instantiation ----------
        internal static Object Clone(Object original, Transform parent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is not GameObject && original is not Component)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                Serial.CopyFields(original, copy, new Dictionary<object, Object>(ReferenceEqualityComparer.Instance));
                copy.name = original.name + "(Clone)";
                Serial.Ensure(copy);
                Serial.AfterLoad(copy);
                if (copy is ScriptableObject so) WakeAsset(so);
                return copy;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            bool mk = MakingTemplate;
            Hold++;
            try
            {
                MakingTemplate = false;
                root = CopyTree(src, map);
                foreach (var kv in map)
                    if (kv.Key is Component c) { Serial.CopyFields(c, kv.Value, map); Serial.AfterLoad(kv.Value); }
                root.name = src.name + "(Clone)";
                if (parent) root._transform.SetParent(parent, false);
                else if (src._transform._parent != null) { root._transform.position = src._transform.position; root._transform.rotation = src._transform.rotation; }
            }
            finally { Hold--; MakingTemplate = mk; }
            Wake(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, Object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, _active = src._active };
            map[src] = go;
            foreach (var c in src._comps)
            {
                if (c is Transform t) { map[c] = t.GetType() == typeof(Transform) ? go._transform : Transform.Replace(go, t.GetType()); continue; }
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._go = go;
                go._comps.Add(n);
                if (c is Behaviour b) ((Behaviour)n)._enabled = b._enabled;
                map[c] = n;
            }
            foreach (var ch in src._transform._children)
            {
                var cc = CopyTree(ch._go, map);
                cc._transform._parent = go._transform;
                go._transform._children.Add(cc._transform);
            }
            return go;
        }

        // ---------- [RuntimeInitializeOnLoadMethod] ----------
        static bool _gameTried;
        internal static IEnumerable<Assembly> GameAssemblies()
        {
            if (!_gameTried) { _gameTried = true; try { Assembly.Load("Game"); } catch { } }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a =>
            {
                var n = a.GetName().Name;
                return !a.IsDynamic && !(n.StartsWith("System") || n.StartsWith("Microsoft") || n.StartsWith("xunit") || n.StartsWith("Newtonsoft")
                    || n == "mscorlib" || n == "netstandard" || n.StartsWith("testhost") || n.StartsWith("NuGet"));
            });
        }

        internal static IEnumerable<Type> AllTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        static readonly Dictionary<Assembly, List<(MethodInfo, bool)>> _inits = new Dictionary<Assembly, List<(MethodInfo, bool)>>();

        internal static void RunInitializers(bool beforeScene)
        {
            foreach (var a in GameAssemblies())
            {
                if (!_inits.TryGetValue(a, out var list))
                    _inits[a] = list = AllTypes(a).Where(t => !t.ContainsGenericParameters)
                        .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        .Select(m => (m, at: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                        .Where(x => x.at != null && x.m.GetParameters().Length == 0)
                        .Select(x => (x.m, x.at.loadType != RuntimeInitializeLoadType.AfterSceneLoad)).ToList();
                // Every load type other than AfterSceneLoad falls into the single before-scene
                // pass and runs in reflection order. Unity runs SubsystemRegistration,
                // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad at separate,
                // ordered points of startup.
                foreach (var (m, before) in list)
                {
                    if (before != beforeScene) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
            }
        }
    }
}
