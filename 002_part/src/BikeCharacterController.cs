/*
 * Keeps a rider character attached to the bike and animated. Start either links a character that
 * is already a child of this object or spawns one from the prefab. Each frame, Update turns the
 * active hip marker's place between the back and forward markers into a pose weight. Bike hops
 * play a jump animation, and a body trigger hit that the bike controller judges a crash switches
 * the rider to ragdoll. Collisions between the layers named in the calls are ignored while the
 * rider is animated and turned back on when the ragdoll takes over.
 */
using RootMotion.FinalIK;
using UnityEngine;

public class BikeCharacterController : MonoBehaviour
{
    [SerializeField]
    private GameObject _characterPrefab;

    [SerializeField]
    private Transform _activeHipPositionWeight;

    [SerializeField]
    private Transform _forwardHipPositionWeight;

    [SerializeField]
    private Transform _backwardHipPositionWeight;

    [SerializeField]
    private BikeController _bikeController;

    /// <summary>
    /// Set once the ragdoll takes over, it stops Update and Jump from driving animations until
    /// RespawnCharacter clears it.
    /// </summary>
    private bool _pauseAnimations;
    private GameObject _characterContainer;
    private RagdollUtility _ragdollUtility;
    private BikerPositionAnimations _bikerPositionAnimations;
    
    private void Start()
    {
        // A prefab reference that is already a child of this object is linked where it stands, and
        // no copy is spawned.
        if(_characterPrefab.transform.parent == transform)
        {
            _pauseAnimations = false;
            
            Physics.IgnoreLayerCollision(9, 8, true);
            Physics.IgnoreLayerCollision(9, 0, true);

            LinkCharacter();
        }
        else
        {
            RespawnCharacter();
        }

        if (_bikeController != null)
        {
            _bikeController.OnBikeHop.AddListener(Jump);
        }
    }

    private void Update()
    {
        if(_pauseAnimations || _bikerPositionAnimations == null)
        {
            return;
        }

        // The weight is the back distance's share of the sum: 1 unit from the back marker and 3
        // from the front gives 1 / (1 + 3) = 0.25, so 0 means at the back marker and 1 at the
        // front one.
        var distanceToBackPosition = (Vector3.Distance(_activeHipPositionWeight.position, _backwardHipPositionWeight.position));
        var totalDistance = Vector3.Distance(_activeHipPositionWeight.position, _forwardHipPositionWeight.position) + distanceToBackPosition;
        var percentageWeight = Mathf.Clamp01(distanceToBackPosition / totalDistance);

        _bikerPositionAnimations.UpdatePositionsWithPercentage(percentageWeight);
    }

    public void ActivateRagdoll()
    {
        if (_ragdollUtility == null)
        {
            return;
        }
        
        _ragdollUtility.EnableRagdoll();
        _pauseAnimations = true;

        Physics.IgnoreLayerCollision(9, 8, false);
        Physics.IgnoreLayerCollision(9, 0, false);
    }

    public void DestroyCharacter()
    {
        if(_characterContainer != null)
        {
            // Only a container spawned by RespawnCharacter is tracked, so a character linked in
            // place at Start is not removed here.
            DestroyImmediate(_characterContainer);
        }
    }

    public void RespawnCharacter()
    {
        if (_characterContainer != null)
        {
            DestroyImmediate(_characterContainer);
        }

        _pauseAnimations = false;
        
        Physics.IgnoreLayerCollision(9, 8, true);
        Physics.IgnoreLayerCollision(9, 0, true);

        // Spawned as a child so that LinkCharacter's child searches find its components.
        _characterContainer = Instantiate(_characterPrefab, transform);
        
        if (_characterContainer == null)
        {
            return;
        }

        _characterContainer.transform.localPosition = Vector3.zero;
        _characterContainer.transform.localRotation = Quaternion.identity;
        _characterContainer.transform.localScale = Vector3.one;

        LinkCharacter();
    }

    public void Jump()
    {
        if (_pauseAnimations || _bikerPositionAnimations == null)
        {
            return;
        }

        _bikerPositionAnimations.AnimateJump();
    }

    private void LinkCharacter()
    {
        // Components are searched anywhere under this object, and the first match of each type is
        // used.
        _ragdollUtility = GetComponentInChildren<RagdollUtility>();
        _bikerPositionAnimations = GetComponentInChildren<BikerPositionAnimations>();

        var bodyTrigger = GetComponentInChildren<BodyTrigger>();

        if (bodyTrigger != null)
        {
            // Each link adds a listener to the trigger it finds; RespawnCharacter destroys the
            // previous character before linking the new one.
            bodyTrigger.OnTriggerEnterEvent.AddListener(HandleOnTriggerEnter);
        }
    }

    private void HandleOnTriggerEnter(Component sender, Collider otherCollider)
    {
        var activateRagdoll = false;

        // The bike controller sets the ref flag; it stays false for ignored tags, the finish, hits
        // after a crash, and NoRagdoll objects.
        _bikeController.HandleCollision(otherCollider, ref activateRagdoll);

        if (activateRagdoll)
        {
            ActivateRagdoll();
        }
    }
}
