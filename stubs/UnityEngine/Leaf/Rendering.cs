// Stand-in for the Unity engine (UnityEngine): renderers, materials, textures, sprites, Animator, ParticleSystem, AnimationCurve (recorded, not rendered).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's renderers, materials, textures, sprites, Animator, ParticleSystem and
    /// AnimationCurve by recording what is set on them rather than drawing anything. A Renderer's
    /// material getter copies the shared Material once and keeps that copy afterwards. Texture2D
    /// reads only an image's width and height from its header and keeps no pixel data, whereas
    /// Unity decodes the pixels.
    /// </summary>
    public class Texture : Object
    {
        [NonSerialized] protected int _width, _height;
        protected internal Texture() { }
        public int width => _width;
        public int height => _height;
    }

    public class Texture2D : Texture
    {
        Texture2D() { }
        public Texture2D(int width, int height) { _width = width; _height = height; }

        /// <summary>Reads the size of PNG or JPEG data; anything else gives the engine's 8x8 error image and false.</summary>
        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = BE(data, 16, 4); h = BE(data, 20, 4);
            }
            else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
                {
                    byte m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = BE(data, i + 5, 2); w = BE(data, i + 7, 2); break; }
                    i += 2 + BE(data, i + 2, 2);
                }
            }
            bool ok = w > 0 && h > 0;
            _width = ok ? w : 8; _height = ok ? h : 8;
            return ok;
        }

        static int BE(byte[] d, int at, int n)
        {
            int v = 0;
            for (int i = 0; i < n; i++) v = v << 8 | d[at + i];
            return v;
        }
    }

    public class Sprite : Object
    {
        Sprite() { }
    }

    /// <summary>Records textures, colours and texture offsets by property name.</summary>
    public class Material : Object
    {
        [NonSerialized] Dictionary<string, Texture> _tex;
        [NonSerialized] Dictionary<string, Color> _col;
        [NonSerialized] Dictionary<string, Vector2> _off;
        Dictionary<string, Texture> Textures => _tex ??= new Dictionary<string, Texture>();
        public Dictionary<string, Color> Colors => _col ??= new Dictionary<string, Color>();
        Dictionary<string, Vector2> Offsets => _off ??= new Dictionary<string, Vector2>();

        Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.Textures) Textures[kv.Key] = kv.Value;
            foreach (var kv in source.Colors) Colors[kv.Key] = kv.Value;
            foreach (var kv in source.Offsets) Offsets[kv.Key] = kv.Value;
        }

        public void SetTexture(string name, Texture value) => Textures[name] = value;
        public Texture GetTexture(string name) => Textures.TryGetValue(name, out var t) ? t : null;
        public void SetColor(string name, Color value) => Colors[name] = value;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => Colors.TryGetValue("_Color", out var c) ? c : Color.white; set => SetColor("_Color", value); }
        public Vector2 mainTextureOffset { get => Offsets.TryGetValue("_MainTex", out var o) ? o : default; set => Offsets["_MainTex"] = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] Material m_Material;
        [NonSerialized] bool _own;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; _own = false; } }

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!_own && m_Material != null) { m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" }; _own = true; }
                return m_Material;
            }
            set { m_Material = value; _own = true; }
        }
    }
    public class MeshRenderer : Renderer { }

    /// <summary>Records parameters (by name) and the states played, in order.</summary>
    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, object> _params;
        [NonSerialized] List<string> _played;
        public Dictionary<string, object> Parameters => _params ??= new Dictionary<string, object>();
        public List<string> PlayedStates => _played ??= new List<string>();

        /// <summary>
        /// SetBool and SetFloat accept any name here and create the entry, whereas Unity's Animator
        /// only sets parameters its controller defines.
        /// </summary>
        public void SetBool(string name, bool value) => Parameters[name] = value;
        public void SetFloat(string name, float value) => Parameters[name] = value;
        public bool GetBool(string name) => Parameters.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>
        /// Only the state name is recorded; layer and normalizedTime are ignored, while Unity's
        /// Animator switches the given layer to that state at that time.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => PlayedStates.Add(stateName);
    }

    /// <summary>Records emission (on/off and rate).</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] bool m_EmissionEnabled = true;
        [SerializeField] float m_Rate = 10f;
        public EmissionModule emission => new EmissionModule(this);

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct EmissionModule
        {
            readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps.m_EmissionEnabled; set => _ps.m_EmissionEnabled = value; }
            public MinMaxCurve rate { get => _ps.m_Rate; set => _ps.m_Rate = value.constant; }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    /// <summary>Keys (in time order) interpolated by their Hermite tangents (the engine's curve; an infinite tangent holds the
    /// value), clamped to the first and last key outside their range.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            var k = keys;
            if (k == null || k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (k[i + 1].time < time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}
