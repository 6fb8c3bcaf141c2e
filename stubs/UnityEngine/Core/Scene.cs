// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes registered by the host, built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int _handle;
        internal Scene(int handle) { _handle = handle; }
        SceneManager.Loaded Info => SceneManager.Info(_handle);
        public string name => _handle == Engine.DdolScene ? "DontDestroyOnLoad" : Info?.Name;
        public static bool operator ==(Scene a, Scene b) => a._handle == b._handle;
        public static bool operator !=(Scene a, Scene b) => a._handle != b._handle;
        public override bool Equals(object o) => o is Scene s && s._handle == _handle;
        public override int GetHashCode() => _handle;
    }

    public static class SceneManager
    {
        internal class Loaded { public int Handle; public string Name; }
        static readonly Dictionary<int, (string name, Action build)> _registered = new Dictionary<int, (string, Action)>();
        static readonly List<Loaded> _loaded = new List<Loaded>();
        static int _active, _building, _nextHandle;
        static bool _firstLoadDone;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static int NewObjectScene => _building != 0 ? _building : _active;
        internal static Loaded Info(int h) => _loaded.FirstOrDefault(l => l.Handle == h);

        internal static void Reset()
        {
            _registered.Clear(); _loaded.Clear(); _building = 0; _firstLoadDone = false;
            // handlers of objects from a previous boot are forgotten with them
            sceneLoaded = Live(sceneLoaded); activeSceneChanged = Live(activeSceneChanged);
            _active = ++_nextHandle;
            _loaded.Add(new Loaded { Handle = _active, Name = "" });
        }
        static T Live<T>(T d) where T : Delegate =>
            d == null ? null : (T)Delegate.Combine(d.GetInvocationList().Where(x => x.Target is not Object o || o._boot == Engine.BootId).ToArray());
        internal static void Register(int index, string name, Action build) => _registered[index] = (name, build);

        public static Scene GetActiveScene() => new Scene(_active);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Lookup(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Lookup(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(Lookup(sceneName), mode);

        static int Lookup(int index)
        {
            if (_registered.ContainsKey(index)) return index;
            Debug.LogError("Scene with build index: " + index + " couldn't be loaded because it has not been added to the build settings.");
            return -1;
        }
        static int Lookup(string name)
        {
            foreach (var kv in _registered)
                if (kv.Value.name == name || kv.Value.name.EndsWith("/" + name) || System.IO.Path.GetFileNameWithoutExtension(kv.Value.name) == name) return kv.Key;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return -1;
        }

        /// <summary>The load happens on the next frame: progress goes to 0.9, then the scene is built once activation is allowed.</summary>
        static AsyncOperation Queue(int index, LoadSceneMode mode)
        {
            if (index < 0) return null;
            var op = new AsyncOperation();
            op._step = o =>
            {
                // Progress jumps straight to 0.9 on the first frame in this stub, where Unity
                // raises it gradually as the load proceeds.
                o.progress = 0.9f;
                if (!o.allowSceneActivation) return;
                Load(index, mode);
                o.Finish();
            };
            return op;
        }

        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = _registered[index];
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Engine.SceneObjects.Where(g => g.transform.parent == null && g._scene != Engine.DdolScene).ToList())
                    Engine.DestroyNow(go);
                _loaded.Clear();
            }
            var info = new Loaded { Handle = ++_nextHandle, Name = name };
            _loaded.Add(info);
            _building = info.Handle;
            Engine.Hold++;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.Hold--; _building = 0; }
            if (mode == LoadSceneMode.Single) _active = info.Handle;
            foreach (var go in Engine.SceneObjects.Where(g => g.transform.parent == null).ToList()) Engine.Wake(go);
            var scene = new Scene(info.Handle);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
            sceneLoaded?.Invoke(scene, mode);
            if (!_firstLoadDone) { _firstLoadDone = true; Engine.RunInitializers(false); }
        }
    }
}
