/*
 * Drives the engine sound through the audio engine. It posts idle, running and stop events as the
 * bike starts and this component is disabled. Each frame it turns acceleration time into an RPM
 * parameter. That time rises while accelerating and falls while braking or coasting at separate
 * rates, is held between zero and the set duration, and maps through a curve onto the min–max RPM
 * range.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
public class EngineSoundEffects : MonoBehaviour
{
    [SerializeField]
    private float _accelerationDuration;

    [SerializeField]
    private float _decelerationMultiplier;

    [SerializeField]
    private float _brakeDecelerationMultiplier;

    [SerializeField]
    private Vector2 _minMaxRpm;

    [SerializeField]
    private AnimationCurve _rpmFromAccelerationTimePercentage;
    
    [SerializeField]
    private string _idleStateEvent;

    [SerializeField]
    private string _runningStateEvent;

    [SerializeField]
    private string _stopStateEvent;

    [SerializeField]
    private string _rpmValueName;

    [SerializeField]
    private BikeController _bikeController;
    
    private float _accelerationTime;

    #region Methods
    /// <summary>
    /// Editor callbacks also fill the bike reference, so an unset field is filled from the scene.
    /// </summary>
    private void Reset()
    {
        InitializeSerializedFields();
    }

    private void OnValidate()
    {
        InitializeSerializedFields();
    }

    private void Awake()
    {
        AudioManager audioManager = AudioManager.Instance;
    }

    private void OnEnable()
    {
        InitializeSerializedFields();

        if (_bikeController != null)
        {
            SetIdle();
            // The engine switches to running on the bike's first acceleration input.
            _bikeController.OnFirstInput.AddListener(SetEngineRunning);
        }
    }

    private void OnDisable()
    {
        AkSoundEngine.PostEvent(_stopStateEvent, gameObject);

        if (_bikeController != null)
            _bikeController.OnFirstInput.RemoveListener(SetEngineRunning);
    }

    // Update is called once per frame
    private void Update()
    {
        if (_bikeController == null)
        {
            return;
        }

        if (_bikeController.IsAccelerating)
        {
            _accelerationTime += Time.deltaTime;
        }
        else if (_bikeController.IsBraking)
        {
            // Braking drains the time at its own multiplier, and coasting drains it at the other
            // one.
            _accelerationTime -= Time.deltaTime * _brakeDecelerationMultiplier;
        }
        else
        {
            _accelerationTime -= Time.deltaTime * _decelerationMultiplier;
        }

        _accelerationTime = Mathf.Clamp(_accelerationTime, 0f, _accelerationDuration);

        // Example: a duration of 4 after 1 s of acceleration gives 0.25; if the curve returns 0.5
        // and the range is 1000–7000, rpm = 0.5 × 6000 + 1000 = 4000.
        var percentage = _accelerationTime / _accelerationDuration;
        var percentageRpm = _rpmFromAccelerationTimePercentage.Evaluate(percentage);
        var rpm = percentageRpm * (_minMaxRpm.y - _minMaxRpm.x) + _minMaxRpm.x;

        AkSoundEngine.SetRTPCValue(_rpmValueName, rpm, gameObject);
    }

    private void InitializeSerializedFields()
    {
        if (_bikeController == null)
        {
            _bikeController = FindObjectOfType<BikeController>();
        }
    }

    public void SetIdle()
    {
        AkSoundEngine.PostEvent(_idleStateEvent, gameObject);
        SetRPM(0);
    }

    public void SetEngineRunning()
    {
        AkSoundEngine.PostEvent(_runningStateEvent, gameObject);
        SetRPM(0);
    }

    public void SetRPM(int rpm)
    {
        // Clearing the time makes RPM climb from the bottom again; the next Update replaces the
        // value sent here.
        _accelerationTime = 0f;

        AkSoundEngine.SetRTPCValue(_rpmValueName, rpm, gameObject);
    }
    #endregion

}
