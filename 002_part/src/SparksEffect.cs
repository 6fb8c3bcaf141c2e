/*
 * Scales spark emission with the bike body's speed each frame. Emission itself starts off on
 * enable and is switched by TogggleEmission.
 */
using UnityEngine;

public class SparksEffect : MonoBehaviour
{
    [SerializeField]
    BikeController _bikeController;

    [SerializeField]
    ParticleSystem _particleSystem;

    [SerializeField]
    float _emissionRate = 2.0f;

    ParticleSystem.EmissionModule _emissionModule;

    private void Reset()
    {
        InitializeSerializedFields();
    }

    void OnValidate()
    {
        InitializeSerializedFields();
    }

    private void OnEnable()
    {
        InitializeSerializedFields();

        if (_bikeController == null || _particleSystem == null)
            return;

        // The emission module is a handle onto the particle system, so changes through this cached
        // copy apply to it.
        _emissionModule = _particleSystem.emission;
        _emissionModule.enabled = false;
    }

    private void Update()
    {
        if (_particleSystem == null || _bikeController == null)
            return;

        // E.g. rate 2 at 15 units/s gives 30 particles per second.
        _emissionModule.rate = new ParticleSystem.MinMaxCurve(_emissionRate * _bikeController.Body.velocity.magnitude);
    }

    public void TogggleEmission(bool enabled)
    {
        _emissionModule.enabled = enabled;
    }

    private void InitializeSerializedFields()
    {
        //ohter components like the SuperMoto bike controller
        if (_bikeController == null)
        {
            // Searches from the hierarchy root, so a bike controller elsewhere under the same root
            // is found.
            _bikeController = transform.root.GetComponentInChildren<BikeController>();
        }

        if (_particleSystem == null)
        {
            _particleSystem = GetComponentInChildren<ParticleSystem>();
        }
    }
}
