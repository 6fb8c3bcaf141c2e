using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Puts the bike back at the level start or at the last checkpoint reached, standing still and
/// under the player's control, with a new rider.
/// </summary>
public class SpawnController : MonoBehaviour
{
    [SerializeField]
    private BikeController _bikeController;

    [SerializeField]
    private BikeCharacterController _bikeCharacterController;

    [SerializeField]
    private CheckpointManager _checkpointManager;

    private SimpleTransform _levelStart;
    private Rigidbody[] _bodies;
    private List<SimpleTransform> _bodyPoses;
    private Checkpoint _lastCheckpoint;

    public int NumberOfCheckpointActivated => _checkpointManager != null ? _checkpointManager.NumberOfCheckpointActivated : 0;

    /// <summary>
    /// Records where the bike starts and how its body and wheels sit under it, so a respawn can
    /// put them back together wherever the ride left them.
    /// </summary>
    private void Start()
    {
        Transform bike = _bikeController.transform;
        _levelStart = new SimpleTransform(bike);
        _bodies = new[] {_bikeController.Body, _bikeController.FrontWheel, _bikeController.BackWheel};
        _bodyPoses = new List<SimpleTransform>();
        foreach (Rigidbody body in _bodies)
        {
            _bodyPoses.Add(new SimpleTransform(body.transform));
        }

        if (_checkpointManager != null)
        {
            _checkpointManager.OnCheckpointReached.AddListener(OnCheckpointReached);
        }
    }

    public void RespawnPlayer(bool wholeLevel)
    {
        Transform bike = _bikeController.transform;
        if (wholeLevel || _lastCheckpoint == null || _lastCheckpoint.Target == null)
        {
            if (wholeLevel && _checkpointManager != null)
            {
                _checkpointManager.ResetCheckpoints();
            }

            _lastCheckpoint = null;
            bike.localPosition = _levelStart.Position;
            bike.localRotation = _levelStart.Rotation;
        }
        else
        {
            bike.position = _lastCheckpoint.Target.position;
            bike.rotation = _lastCheckpoint.Target.rotation;
        }

        for (var i = 0; i < _bodies.Length; i++)
        {
            Rigidbody body = _bodies[i];
            if (body.transform != bike)
            {
                body.transform.localPosition = _bodyPoses[i].Position;
                body.transform.localRotation = _bodyPoses[i].Rotation;
            }

            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }

        _bikeController.ResetUserControlled();

        if (_bikeCharacterController != null)
        {
            _bikeCharacterController.RespawnCharacter();
        }
    }

    private void OnCheckpointReached(Component sender, CheckpointReachedEventArgs args)
    {
        _lastCheckpoint = args.Checkpoint.GetComponent<Checkpoint>();
    }
}
