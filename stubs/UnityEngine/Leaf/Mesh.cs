// Stand-in for the Unity engine (UnityEngine): Mesh, only the vertex data TextMesh Pro hands over (copied in and out, as the engine does).
namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color32[] _colors32 = new Color32[0];
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color32[] colors32 { get => (Color32[])_colors32.Clone(); set => _colors32 = (Color32[])(value ?? new Color32[0]).Clone(); }
    }
}
