/*
 * Animates the scale of each TextMeshPro character about its own centre, and plays queued text
 * changes as grow-and-shrink pulses. The helper listens for global text-changed events and keeps a
 * copy of the freshly built vertex data for its own text. Every scale step rebuilds the live mesh
 * from that copy, so steps never compound. The update effect queues each new text with a paused
 * tween. Only the head of the queue plays, and each finished tween starts the next.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;
using System.Collections.Generic;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextMeshProScaleHelper : MonoBehaviour
{
    [SerializeField]
    private TMP_Text _textMesh;

    /// <summary>
    /// Holds the unscaled vertices, UVs and colours from the last text rebuild. It stays null until
    /// the first text change arrives.
    /// </summary>
    private TMP_MeshInfo[] _cachedMeshInfoVertexData;
    private float _animatedScale = 1f;

    public float AnimatedScale
    {
        get => _animatedScale;
        set => UpdateScale(value);
    }

    private void OnEnable()
    {
        if (_textMesh == null)
        {
            _textMesh = GetComponent<TMP_Text>();
        }

       // The event fires for every TextMeshPro object, so OnTextChanged filters by identity.
       TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChanged);
    }

    private void OnDisable()
    {
        TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChanged);
    }

    public Tween DoScale(float to, float duration)
    {
        return DOTween.To(() => _animatedScale, UpdateScale, to, duration);
    }

    public Tween DoPunchScale(float duration, float direction, int vibrato, float elasticity)
    {
        // The punch runs along x only, and that component is applied as a uniform scale.
        return DOTween.Punch(() => Vector3.one * AnimatedScale, (x) => UpdateScale(x.x), new Vector3(direction, 0, 0), duration, vibrato, elasticity);
    }

    private void OnTextChanged(Object obj)
    {
        if (obj != _textMesh)
        {
            return;
        }

        _cachedMeshInfoVertexData = _textMesh.textInfo.CopyMeshInfoVertexData();
    }

    private void UpdateScale(float scale)
    {
        // Steps smaller than 0.01 are dropped without storing them. For example, moving from 1 to
        // 1.005 leaves the scale at 1.
        if (Mathf.Abs(_animatedScale - scale) < 0.01f)
        {
            return;
        }

        // The value is stored even when no cached mesh exists yet, so later tweens start from it.
        _animatedScale = scale;

        if (_textMesh == null || _cachedMeshInfoVertexData == null || _cachedMeshInfoVertexData.Length == 0)
        {
            return;
        }

        ScaleTextMesh(_textMesh.textInfo, _cachedMeshInfoVertexData, _animatedScale);
    }

    private void ScaleTextMesh(TMP_TextInfo textInfo, TMP_MeshInfo[] meshInfoVertexData, float scale)
    {
        int charCount = textInfo.characterCount;

        if (charCount == 0)
        {
            return;
        }

        for (int i = 0; i < charCount; i++)
        {
            TMP_CharacterInfo charInfo = textInfo.characterInfo[i];

            if (!charInfo.isVisible)
            {
                continue;
            }

            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

            Vector3[] srcVertices = meshInfoVertexData[materialIndex].vertices;
            // Vertices 0 and 2 are diagonal corners, so their midpoint is the glyph centre. For
            // corners (0,0) and (10,20), the centre is (5,10).
            Vector2 charCentre = (srcVertices[vertexIndex + 0] + srcVertices[vertexIndex + 2]) / 2;
            Vector3 offset = charCentre;

            Vector3[] destVertices = textInfo.meshInfo[materialIndex].vertices;
            destVertices[vertexIndex + 0] = srcVertices[vertexIndex + 0] - offset;
            destVertices[vertexIndex + 1] = srcVertices[vertexIndex + 1] - offset;
            destVertices[vertexIndex + 2] = srcVertices[vertexIndex + 2] - offset;
            destVertices[vertexIndex + 3] = srcVertices[vertexIndex + 3] - offset;

            // Each vertex is moved to the origin, scaled, then moved back. At scale 1.5, vertex
            // (0,0) becomes (-5,-10), then (-7.5,-15), then (-2.5,-5).
            var matrix = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, Vector3.one * scale);

            destVertices[vertexIndex + 0] = matrix.MultiplyPoint3x4(destVertices[vertexIndex + 0]);
            destVertices[vertexIndex + 1] = matrix.MultiplyPoint3x4(destVertices[vertexIndex + 1]);
            destVertices[vertexIndex + 2] = matrix.MultiplyPoint3x4(destVertices[vertexIndex + 2]);
            destVertices[vertexIndex + 3] = matrix.MultiplyPoint3x4(destVertices[vertexIndex + 3]);

            destVertices[vertexIndex + 0] += offset;
            destVertices[vertexIndex + 1] += offset;
            destVertices[vertexIndex + 2] += offset;
            destVertices[vertexIndex + 3] += offset;

            // UVs and colours are restored from the cached copy as well, so the whole quad matches
            // the original data.
            Vector2[] srcUVS = meshInfoVertexData[materialIndex].uvs0;
            Vector2[] destUVS = textInfo.meshInfo[materialIndex].uvs0;
            destUVS[vertexIndex + 0] = srcUVS[vertexIndex + 0];
            destUVS[vertexIndex + 1] = srcUVS[vertexIndex + 1];
            destUVS[vertexIndex + 2] = srcUVS[vertexIndex + 2];
            destUVS[vertexIndex + 3] = srcUVS[vertexIndex + 3];

            Color32[] srcColors = meshInfoVertexData[materialIndex].colors32;
            Color32[] destColors = textInfo.meshInfo[materialIndex].colors32;
            destColors[vertexIndex + 0] = srcColors[vertexIndex + 0];
            destColors[vertexIndex + 1] = srcColors[vertexIndex + 1];
            destColors[vertexIndex + 2] = srcColors[vertexIndex + 2];
            destColors[vertexIndex + 3] = srcColors[vertexIndex + 3];
        }

        // Every sub-mesh is pushed back to the renderer, including those without visible
        // characters.
        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            textInfo.meshInfo[i].mesh.vertices = textInfo.meshInfo[i].vertices;
            textInfo.meshInfo[i].mesh.uv = textInfo.meshInfo[i].uvs0;
            textInfo.meshInfo[i].mesh.colors32 = textInfo.meshInfo[i].colors32;
            _textMesh.UpdateGeometry(textInfo.meshInfo[i].mesh, i);
        }
    }
}

public class TextMeshScaleUpdateEffect : TextUpdateEffect
{
    [SerializeField]
    private float _delay;
    [SerializeField]
    private TMP_Text _textMesh;
    [SerializeField]
    private TextMeshProScaleHelper _scaleHelper;
    [SerializeField]
    private float _scale = 1.5f;
    [SerializeField]

    private float _duration = 1f;

    /// <summary>
    /// Texts and tweens are enqueued in pairs, one of each per UpdateText call, so their order
    /// stays matched.
    /// </summary>
    private Queue<string> _textQueue = new Queue<string>();
    private Queue<Tween> _tweenQueue = new Queue<Tween>();

    public override void UpdateText(string text)
    {
        // Fields left unassigned are found on this object first.
        InitializeSerializedFields();
        _textQueue.Enqueue(text);
        // The tween grows to _scale over half the duration, then yoyos back. It ignores time scale
        // and starts paused.
        Tween launchTween = _scaleHelper.DoScale(_scale, _duration * 0.5f)
            .SetEase(Ease.Linear)
            .SetLoops(2, LoopType.Yoyo)
            .SetUpdate(true)
            .OnStart(UpdateText)
            .OnComplete(LaunchNextTween).Pause();
        _tweenQueue.Enqueue(launchTween);

        // A count of one means nothing else is running. Only that tween gets the delay and is
        // played here, while later ones wait for LaunchNextTween with no delay.
        if (_tweenQueue.Count == 1)
        {
            launchTween.SetDelay(_delay);
            launchTween.Play();
        }
    }

    private void InitializeSerializedFields()
    {
        if (_textMesh == null)
        {
            _textMesh = GetComponent<TMP_Text>();
        }

        if (_scaleHelper == null && _textMesh != null)
        {
            _scaleHelper = _textMesh.gameObject.GetComponent<TextMeshProScaleHelper>();
        }
    }

    private void UpdateText()
    {
        _textMesh.text = _textQueue.Dequeue();
    }

    /// <summary>
    /// Removes the finished tween at the head, then plays the next queued one if there is any.
    /// </summary>
    private void LaunchNextTween()
    {
        _tweenQueue.Dequeue();
        var nextTween = _tweenQueue.Count > 0 ? _tweenQueue.Peek() : null;
        nextTween?.Play();
    }
}
