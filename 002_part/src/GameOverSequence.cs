/*
 * Runs the end-of-level sequence. TriggerSequence records the bike, fills the game-over canvas and
 * raises a started event; the other public methods take no arguments and use the bike it stores.
 * MoveBikerToDeathPoint brakes the bike in a coroutine until it is near a death point along x,
 * then freezes it and raises a second event. SwitchCameraFocus and ChangeOffset retarget and pan
 * the follow camera. The bike methods depend on TriggerSequence having run first.
 */
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using System.Collections;

public class GameOverSequence : MonoBehaviour
{
    [SerializeField]
    private bool _moveCameraFocusOnPlayer = false;

    [SerializeField]
    private Vector3 _cameraTargetOffset;

    [SerializeField]
    private float _cameraFollowSpeed;

    [SerializeField]
    private Transform _cameraFocus;

    [SerializeField]
    private Transform _deathPoint;

    [SerializeField]
    private GameOverCanvas _gameOverCanvas;

    [SerializeField]
    private UnityEvent _onSequenceStarted;

    [SerializeField]
    private UnityEvent _onDeathPositionReached;

    [HideInInspector]
    [SerializeField]
    private CameraFollow _cameraFollow;

    /// <summary>
    /// In the editor, fills the hidden camera reference by searching the scene.
    /// </summary>
    private void OnValidate()
    {
        InitializeSerializedFields();
    }

    private void Reset()
    {
        InitializeSerializedFields();
    }

    private BikeController _bikeController;

    [SerializeField]
    private bool _setBikeBodyKinematic = true;

    public void TriggerSequence(LevelController levelController)
    {
        _bikeController = levelController.BikeController;
        
        if(_gameOverCanvas != null)
        {
            _gameOverCanvas.ShowGameOverStats(levelController);
        }

        _onSequenceStarted.Invoke();
    }

    public void MoveBikerToDeathPoint()
    {
        if (_bikeController != null)
        {
            StartCoroutine(MoveRigidbodyToDeathPoint(_bikeController));
        }
    }

    public void SwitchCameraFocus()
    {
        if (_cameraFollow == null)
            return;

        if (_moveCameraFocusOnPlayer)
        {
            // Starting the focus at the camera's current target keeps the view from jumping when
            // the new target is applied.
            _cameraFocus.position = _cameraFollow.Target.position;
        }

        _cameraFollow.UpdateCameraSettings(_cameraFocus, _cameraTargetOffset, _cameraFollowSpeed);
    }

    public void ChangeOffset()
    {
        // Freezing here matches the end of the coroutine and uses the bike stored by
        // TriggerSequence.
        _bikeController.Body.isKinematic = _setBikeBodyKinematic;
        _bikeController.FrontWheel.angularVelocity = _bikeController.BackWheel.angularVelocity = Vector3.zero;
        // Only x of the offset changes: y and z are copied from the camera, and the tween moves
        // the offset linearly over 10 seconds.
        _cameraTargetOffset.y = _cameraFollow.TargetOffset.y;
        _cameraTargetOffset.z = _cameraFollow.TargetOffset.z;

        DOTween.To(() => _cameraFollow.TargetOffset, (offset) => _cameraFollow.TargetOffset = offset, _cameraTargetOffset, 10.0f)
            .SetEase(Ease.Linear);
    }

    void InitializeSerializedFields()
    {
        if (_cameraFollow == null)
            _cameraFollow = FindObjectOfType<CameraFollow>();
    }

    IEnumerator MoveRigidbodyToDeathPoint(BikeController bikeController)
    {
        Rigidbody bikeRigidbody = bikeController.Body;

        // Only horizontal distance is considered; the loop ends within 0.5 units of the death
        // point, or once the bike no longer moves towards it.
        float distance = _deathPoint.position.x - bikeRigidbody.position.x;

        while (Mathf.Abs(distance) > 0.5f && distance * bikeRigidbody.velocity.x > 0f)
        {
            // Waiting for the fixed step means each check sees the velocity after physics has run.
            yield return new WaitForFixedUpdate();

            // The body's own velocity of this step, so gravity and bounces stay in y and z.
            Vector3 v = bikeRigidbody.velocity;

            if (Mathf.Abs(v.x) > 5.0f)
            {
                // Damping grows as distance or speed shrink, e.g. distance 10 and speed 20
                // multiply speed by about 0.9875, down to a stop, never a reversal, near the
                // point. Below 5 units/s speed is left unchanged.
                v.x *= Mathf.Max(0f, 1 - (1 / (distance * distance) + (1 / (v.x * v.x))));
                bikeRigidbody.velocity = v;
            }

            distance = _deathPoint.position.x - bikeRigidbody.position.x;
        }

        // The inspector decides whether the body turns kinematic; either way the wheels stop
        // spinning before the reached event.
        bikeController.Body.isKinematic = _setBikeBodyKinematic;
        bikeController.FrontWheel.angularVelocity = bikeController.BackWheel.angularVelocity = Vector3.zero;
        _onDeathPositionReached.Invoke();
    }
}
