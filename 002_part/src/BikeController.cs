/*
 * Turns player input into physics on a bike built from wheel and body rigidbodies. Update polls
 * input into flags, and FixedUpdate reads those flags to add drive torque to the rear wheel, brake
 * by shrinking the wheels' spin cap, tilt the body, slide the rider's hips between the back and
 * front markers, and run a three-state hop sequence. HandleOnWheelContactChanged keeps a bit set
 * of grounded wheels that the tilt and hop logic checks. HandleCollision ends user control on a
 * crash or finish and raises the matching event. The two Reset methods restore control, or the
 * wait for first input, before a restart.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Events;

public class BikeController : MonoBehaviour
{
    public enum JumpStates
    {
        None,
        JumpStarted,
        BikeIsInAir
    }
    
    /// <summary>
    /// Assigning this overwrites the full rotation freeze that braking sets, leaving the wheels
    /// free to spin about Z only.
    /// </summary>
    private const RigidbodyConstraints Constraints =
            RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;

    [SerializeField]
    private Transform _hips;

    [SerializeField]
    private Transform _hipsBackPosition;

    [SerializeField]
    private Transform _hipsFrontPosition;

    [SerializeField]
    private Rigidbody _backWheel;

    [SerializeField]
    private Rigidbody _frontWheel;

    [SerializeField]
    private Rigidbody _body;

    [SerializeField]
    private UnityEvent _onFirstInput;

    [SerializeField]
    private UnityEvent _onBikeHop;

    [SerializeField]
    private UnityEvent _onBikeCrashed;

    [SerializeField]
    private UnityEvent _onCompletedLevel;
    
    /// <summary>
    /// Cleared by HandleCollision; while false, no input is read and no forces are applied.
    /// </summary>
    private bool _isUserControlled = true;
    /// <summary>
    /// While true, ReadInput looks only at acceleration, so brake, tilt and jump keep their earlier
    /// values.
    /// </summary>
    private bool _isFirstInput = true;    
    private bool _isAccelerating;
    private bool _isBraking;
    private bool _isTiltingRight;
    private bool _isTiltingLeft;
    private bool _isJumping;
    private bool _isCrashed;

    /// <summary>
    /// Counts the fixed steps spent in JumpStarted.
    /// </summary>
    private int _jumpFrameCounter = 0;
    private JumpStates _jumpState;
    /// <summary>
    /// Bit flags: Rear and Front are each set while that wheel reports ground contact.
    /// </summary>
    private MotorcycleContactPoint _motorcycleContactPoint;
    private Rewired.Player _playerInput;
    private BikePhysicsSettings _bikePhysics;

    #region Properties
    public bool IsUserControlled 
    { 
        get
        {
            return _isUserControlled;
        }
    }

    public bool IsAccelerating 
    { 
        get
        {
            return _isAccelerating;
        } 
    }

    public bool IsBraking
    {
        get
        {
            return _isBraking;
        }
    }

    /// <summary>
    /// Reports the left-tilt input, which is the one that pulls the hips toward the back marker.
    /// </summary>
    public bool IsLeaningBack
    {
        get
        {
            return _isTiltingLeft;
        }
    }

    public JumpStates JumpState
    { 
        get
        {
            return _jumpState;
        } 
    }

    public MotorcycleContactPoint MotorcycleContactPoint
    {
        get
        {
            return _motorcycleContactPoint;
        }
    }

    public Rigidbody BackWheel 
    { 
        get
        {
            return _backWheel;
        } 
    }

    public Rigidbody FrontWheel 
    { 
        get
        {
            return _frontWheel;
        } 
    }

    public Rigidbody Body
    { 
        get
        {
            return _body;
        } 
    }

    public UnityEvent OnFirstInput
    {
        get
        {
            return _onFirstInput;
        }
    }

    public UnityEvent OnBikeHop
    {
        get
        {
            return _onBikeHop;
        }
    }

    public UnityEvent OnBikeCrashed
    {
        get
        {
            return _onBikeCrashed;
        }
    }

    public UnityEvent OnCompletedLevel
    {
        get
        {
            return _onCompletedLevel;
        }
    }    
    #endregion

    #region Methods
    private void Start()
    {
        // The settings object is kept and read again on every fixed step, so changes to it apply
        // while riding.
        _bikePhysics = ResourceSingleton<BikePhysicsSettings>.Instance;

        _backWheel.maxAngularVelocity = _bikePhysics.WheelMaxAngularVelocity;
        _frontWheel.maxAngularVelocity = _bikePhysics.WheelMaxAngularVelocity;

        _playerInput = GameInputManager.Instance.MainPlayer;

        // The bike starts braked, so it holds still until the first acceleration lets ReadInput
        // read the real brake input.
        _isBraking = true;
    }

    private void Update()
    {
        ReadInput();
    }

    private void FixedUpdate()
    {
        if(!_isUserControlled)
        {
            return;
        }

        if (_isAccelerating)
        {
            // Drive torque acts about Z, the only rotation axis the constraints leave free, as an
            // impulse scaled by the step time.
            _backWheel.AddTorque(new Vector3(0f, 0f, -_bikePhysics.BikeSpeed * Time.deltaTime), ForceMode.Impulse);
        }

        if (_isBraking)
        {
            // Braking eases the spin cap toward zero; at a 0.02 s step each step keeps 90%, so a
            // cap of 50 goes 45, 40.5 and so on, and falls below 1 after 38 steps.
            _backWheel.maxAngularVelocity = Mathf.Lerp(_backWheel.maxAngularVelocity, 0f, Time.deltaTime * 5f);
            _frontWheel.maxAngularVelocity = Mathf.Lerp(_frontWheel.maxAngularVelocity, 0f, Time.deltaTime * 5f);

            // Only the rear cap is checked, and both wheels lock together once it drops under 1.
            if (_backWheel.maxAngularVelocity < 1f)
            {
                _backWheel.freezeRotation = true;
                _frontWheel.freezeRotation = true;
            }
        }

        if (!_isBraking)
        {
            // While not braking, the full cap and the Z-only constraints are restored on every
            // step, which unlocks wheels frozen by braking.
            _backWheel.maxAngularVelocity = _bikePhysics.WheelMaxAngularVelocity;
            _frontWheel.maxAngularVelocity = _bikePhysics.WheelMaxAngularVelocity;

            _backWheel.constraints = Constraints;
            _frontWheel.constraints = Constraints;
        }

        if (_isTiltingLeft)
        {
            if ((_motorcycleContactPoint & MotorcycleContactPoint.Rear) != 0)
            {
                // At a 0.02 s step, 60 * deltaTime is 1.2, so the body gets 1.2 × Wheelie of
                // torque per step.
                _body.AddTorque(new Vector3(0f, 0f, _bikePhysics.Wheelie * 60f * Time.deltaTime));
            }
            else
            {
                _body.AddTorque(new Vector3(0f, 0f, _bikePhysics.Wheelie * 60f * Time.deltaTime));
            }

            // The hips move toward the back marker by a fraction of the gap each step.
            _hips.position = Vector3.Lerp(_hips.position, _hipsBackPosition.position, Time.deltaTime * _bikePhysics.BikerMovementSpeed);
            // The rotation blend is 1 minus the remaining squared distance over the squared
            // back-to-front span: hips halfway along leave 0.25 of the span squared, so t = 0.75,
            // and at the marker t = 1.
            _hips.rotation = Quaternion.Lerp(_hips.rotation, _hipsBackPosition.rotation, 1f - ((Vector3.SqrMagnitude(_hips.position - _hipsBackPosition.position)) / Vector3.SqrMagnitude(_hipsFrontPosition.position - _hipsBackPosition.position)));
        }

        if (_isTiltingRight)
        {
            if ((_motorcycleContactPoint & MotorcycleContactPoint.Front) != 0)
            {
                // Horsie torque turns the body the opposite way to the wheelie torque.
                _body.AddTorque(new Vector3(0f, 0f, -_bikePhysics.Horsie * 60f * Time.deltaTime));
            }
            else
            {
                _body.AddTorque(new Vector3(0f, 0f, -_bikePhysics.Horsie * 60f * Time.deltaTime));
            }

           _hips.position = Vector3.Lerp(_hips.position, _hipsFrontPosition.position, Time.deltaTime * _bikePhysics.BikerMovementSpeed);
            // This is the mirror of the back-marker blend, measured against the front marker.
            _hips.rotation = Quaternion.Lerp(_hips.rotation, _hipsFrontPosition.rotation, 1f - ((Vector3.SqrMagnitude(_hips.position - _hipsFrontPosition.position)) / Vector3.SqrMagnitude(_hipsFrontPosition.position - _hipsBackPosition.position)));
        }

        // Hop states: None becomes JumpStarted when jump is held with the rear wheel grounded.
        // JumpStarted becomes BikeIsInAir once the rear leaves the ground, or returns to None
        // after more than 60 steps. BikeIsInAir becomes None when the rear lands.
        switch (_jumpState)
        {   
            case JumpStates.None:
                if (_isJumping && (_motorcycleContactPoint & MotorcycleContactPoint.Rear) != 0)
                {
                    // VelocityChange adds straight to the body's velocity without regard to its
                    // mass.
                    _body.AddForce(Vector3.up * _bikePhysics.JumpForce, ForceMode.VelocityChange);
                    _body.AddForce(Vector3.up * _bikePhysics.JumpForce, ForceMode.VelocityChange);

                    _jumpState = JumpStates.JumpStarted;
                    _jumpFrameCounter = 0;

                    // Raised once per hop start; BikeCharacterController plays its jump animation
                    // from this event.
                    _onBikeHop.Invoke();
                }
                break;

            case JumpStates.JumpStarted:
                _jumpFrameCounter++;
                
                if ((_motorcycleContactPoint & MotorcycleContactPoint.Rear) == 0)
                {
                    _jumpState = JumpStates.BikeIsInAir;
                }
                else if (_jumpFrameCounter > 60)
                {
                    _jumpState = JumpStates.None;
                }
                break;

            case JumpStates.BikeIsInAir:
                if ((_motorcycleContactPoint & MotorcycleContactPoint.Rear) != 0)
                {
                    _jumpState = JumpStates.None;
                }
                break;
        }
    }

    private void ReadInput()
    {
        if (!_isUserControlled)
        {
            return;
        }

        // Accelerating needs both the Vertical button held and a positive Vertical axis.
        _isAccelerating = _playerInput.GetButton((int)DefaultActionId.Vertical) && _playerInput.GetAxis((int)DefaultActionId.Vertical) > 0f;

        // start game on first input gotten.
        if (_isFirstInput)
        {
            // Until the first acceleration, the method returns here each frame.
            if (!_isAccelerating)
            {
                return;
            }

            _isFirstInput = false;

            // LevelController starts the level from this event, and EngineSoundEffects switches
            // the engine to running.
            _onFirstInput.Invoke();
        }

        _isTiltingRight = _playerInput.GetButton((int)DefaultActionId.Horizontal) && _playerInput.GetAxis((int)DefaultActionId.Horizontal) > 0f;
        // Left tilt uses the negative Horizontal button with a negative axis, and braking does the
        // same on Vertical.
        _isTiltingLeft = _playerInput.GetNegativeButton((int)DefaultActionId.Horizontal) && _playerInput.GetAxis((int)DefaultActionId.Horizontal) < 0f;
        _isBraking = _playerInput.GetNegativeButton((int)DefaultActionId.Vertical) && _playerInput.GetAxis((int)DefaultActionId.Vertical) < 0f;
        _isJumping = _playerInput.GetButton((int)DefaultActionId.Jump);
    }

    /// <summary>
    /// Brakes the bike again and waits for a new first acceleration; LevelController calls this on
    /// a full restart.
    /// </summary>
    public void ResetFirstInput()
    {
        _isBraking = true;
        _isFirstInput = true;
    }

    /// <summary>
    /// Clearing the crash flag lets the next collision count as a crash again.
    /// </summary>
    public void ResetUserControlled()
    {
        _isCrashed = false;
        _isUserControlled = true;
    }    

    public void HandleCollision(Collider otherCollider, ref bool activateRagdoll)
    {
        // Checkpoints and boosters pass without touching control or crash state.
        if (otherCollider.CompareTag("Checkpoint") || otherCollider.CompareTag("Booster"))
        {
            return;
        }

        // Any other hit, the finish included, ends user control before the tags below are checked.
        _isUserControlled = false;

        if (otherCollider.CompareTag("Finish"))
        {
            _onCompletedLevel.Invoke();
            return;
        }
        
        // Hits after a crash are ignored, so the crash event and ragdoll request happen once until
        // ResetUserControlled.
        if (_isCrashed)
        {
            return;
        }

        _isCrashed = true;

        // A ragdoll is asked for unless the object is tagged NoRagdoll; no other path writes the
        // flag.
        activateRagdoll = !otherCollider.CompareTag("NoRagdoll");
        
        _isAccelerating = false;

       _onBikeCrashed.Invoke();
    }

    /// <summary>
    /// Each report sets or clears one bit; for example, a grounded rear wheel and an airborne front
    /// wheel leave only Rear set.
    /// </summary>
    public void HandleOnWheelContactChanged(Component sender, WheelContactInfoEventArgs wheelContactInfoEventArgs)
    {
        if (wheelContactInfoEventArgs.IsRearWheel)
        {
            if (wheelContactInfoEventArgs.IsGrounded)
            {
                _motorcycleContactPoint |= MotorcycleContactPoint.Rear;
            }
            else
            {
                _motorcycleContactPoint &= ~MotorcycleContactPoint.Rear;
            }
        }
        else
        {
            if (wheelContactInfoEventArgs.IsGrounded)
            {
                _motorcycleContactPoint |= MotorcycleContactPoint.Front;
            }
            else
            {
                _motorcycleContactPoint &= ~MotorcycleContactPoint.Front;
            }
        }
    }
    #endregion
}
