// Stand-in for TextMesh Pro (TMPro): text components whose mesh is one quad per visible character, and the text-changed event.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

    public struct TMP_CharacterInfo
    {
        public char character;
        public int index, materialReferenceIndex, vertexIndex;
        public bool isVisible;
    }

    /// <summary>The vertex data of one material's sub-mesh: 4 entries per visible character (bottom-left, top-left, top-right, bottom-right).</summary>
    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Vector2[] uvs0;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        /// <summary>Copies of the vertex, uv and colour arrays (no meshes).</summary>
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var r = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < r.Length; i++)
                r[i] = new TMP_MeshInfo
                {
                    vertices = (Vector3[])meshInfo[i].vertices.Clone(),
                    uvs0 = (Vector2[])meshInfo[i].uvs0.Clone(),
                    colors32 = (Color32[])meshInfo[i].colors32.Clone(),
                };
            return r;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36;
        [NonSerialized] TMP_TextInfo _info;

        /// <summary>Setting a different text regenerates the mesh and raises TEXT_CHANGED_EVENT.</summary>
        public virtual string text
        {
            get => m_text;
            // Regenerates the mesh at once, unlike TextMesh Pro, which only marks the text dirty
            // and rebuilds it at the next canvas update; a text equal to the current one returns
            // early in both.
            set { value ??= ""; if (value == m_text) return; m_text = value; ForceMeshUpdate(); }
        }
        public TMP_TextInfo textInfo => _info ?? Generate();
        public Mesh mesh => textInfo.meshInfo[0].mesh;

        public void ForceMeshUpdate()
        {
            Generate();
            TMPro_EventManager.ON_TEXT_CHANGED(this);
        }

        /// <summary>Pushes the (edited) vertex data of every sub-mesh into its mesh.</summary>
        public void UpdateVertexData() => UpdateVertexData(TMP_VertexDataUpdateFlags.All);
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
            var mi = textInfo.meshInfo;
            for (int i = 0; i < mi.Length; i++)
            {
                if ((flags & TMP_VertexDataUpdateFlags.Vertices) != 0) mi[i].mesh.vertices = mi[i].vertices;
                if ((flags & TMP_VertexDataUpdateFlags.Uv0) != 0) mi[i].mesh.uv = mi[i].uvs0;
                if ((flags & TMP_VertexDataUpdateFlags.Colors32) != 0) mi[i].mesh.colors32 = mi[i].colors32;
                UpdateGeometry(mi[i].mesh, i);
            }
        }

        /// <summary>Hands sub-mesh `index` to the renderer: nothing is drawn here, the mesh itself is the record.</summary>
        public virtual void UpdateGeometry(Mesh mesh, int index) { }

        /// <summary>Lays the characters out left to right (0.6 x m_fontSize wide, m_fontSize high, new lines 1.2 x m_fontSize lower), one quad per visible character.</summary>
        TMP_TextInfo Generate()
        {
            var info = _info ??= new TMP_TextInfo();
            string s = m_text ?? "";
            int visible = 0;
            foreach (var ch in s) if (!char.IsWhiteSpace(ch)) visible++;
            var mi = new TMP_MeshInfo
            {
                mesh = info.meshInfo.Length > 0 && info.meshInfo[0].mesh != null ? info.meshInfo[0].mesh : new Mesh(),
                vertices = new Vector3[visible * 4], uvs0 = new Vector2[visible * 4], colors32 = new Color32[visible * 4],
            };
            info.characterCount = s.Length;
            info.characterInfo = new TMP_CharacterInfo[s.Length];
            float w = m_fontSize * 0.6f, h = m_fontSize, x = 0, y = 0;
            Color32 col = color;
            int v = 0;
            for (int i = 0; i < s.Length; i++)
            {
                var ci = new TMP_CharacterInfo { character = s[i], index = i, isVisible = !char.IsWhiteSpace(s[i]) };
                if (s[i] == '\n') { x = 0; y -= h * 1.2f; }
                else
                {
                    if (ci.isVisible)
                    {
                        ci.vertexIndex = v;
                        mi.vertices[v] = new Vector3(x, y, 0); mi.vertices[v + 1] = new Vector3(x, y + h, 0);
                        mi.vertices[v + 2] = new Vector3(x + w, y + h, 0); mi.vertices[v + 3] = new Vector3(x + w, y, 0);
                        mi.uvs0[v] = new Vector2(0, 0); mi.uvs0[v + 1] = new Vector2(0, 1); mi.uvs0[v + 2] = new Vector2(1, 1); mi.uvs0[v + 3] = new Vector2(1, 0);
                        for (int k = 0; k < 4; k++) mi.colors32[v + k] = col;
                        v += 4;
                    }
                    x += w;
                }
                info.characterInfo[i] = ci;
            }
            // There is always exactly one sub-mesh, and materialReferenceIndex stays 0, whereas
            // TextMesh Pro keeps one sub-mesh per material, such as fallback fonts.
            info.meshInfo = new[] { mi };
            UpdateVertexData();
            return info;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A list of listeners; adding one twice keeps one.</summary>
    public class FastAction<A>
    {
        readonly List<Action<A>> _list = new List<Action<A>>();
        public void Add(Action<A> rhs) { if (!_list.Contains(rhs)) _list.Add(rhs); }
        public void Remove(Action<A> rhs) => _list.Remove(rhs);
        public void Call(A a) { foreach (var f in _list.ToArray()) f(a); }
        internal void Clear() => _list.Clear();
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<Object> TEXT_CHANGED_EVENT = new FastAction<Object>();
        static TMPro_EventManager() { Engine.Booting += TEXT_CHANGED_EVENT.Clear; }
        public static void ON_TEXT_CHANGED(Object obj) => TEXT_CHANGED_EVENT.Call(obj);
    }
}
