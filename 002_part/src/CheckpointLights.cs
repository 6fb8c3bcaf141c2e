/*
 * Swaps a renderer's main texture and emission colour between two serialized pairs chosen by a
 * bool, starting with true on start. The sender overload forwards to the same method.
 */
using UnityEngine;

public class CheckpointLights : MonoBehaviour
{
    [SerializeField]
    private Renderer _renderer;

    [SerializeField]
    private Color _emissiveLightOffColour;

    [SerializeField]
    private Color _emissiveLightOnColour;

    [SerializeField]
    private Texture _lightOffTexture;

    [SerializeField]
    private Texture _lightOnTexture;

    private void Start()
    {
        SetLightState(true);
    }

    public void SetLightState(Component sender, bool activated)
    {
        SetLightState(activated);
    }

    public void SetLightState(bool activated)
    {
        if (_renderer == null || _renderer.material == null)
            return;

        Texture lightTexture = activated ? _lightOffTexture : _lightOnTexture;
        Color emissiveColour = activated ? _emissiveLightOffColour : _emissiveLightOnColour;

        // Without the chosen texture nothing changes, not even the colour.
        if (lightTexture == null)
            return;

        // renderer.material is this renderer's own material instance, so other users of the asset
        // are unaffected.
        _renderer.material.SetTexture("_MainTex", lightTexture);
        _renderer.material.SetColor("_EmissionColor", emissiveColour);
    }
}
