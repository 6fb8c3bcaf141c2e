using UnityEngine;

/// <summary>
/// Moves the camera towards its target plus an offset, each frame closing speed * deltaTime of
/// the gap.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [SerializeField]
    private Transform _target;

    [SerializeField]
    private Vector3 _targetOffset;

    [SerializeField]
    private float _speed = 5f;

    public Transform Target => _target;

    public Vector3 TargetOffset
    {
        get { return _targetOffset; }
        set { _targetOffset = value; }
    }

    private void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        transform.position = Vector3.Lerp(transform.position, _target.position + _targetOffset, Mathf.Clamp01(_speed * Time.deltaTime));
    }

    public void UpdateCameraSettings(Transform target, Vector3 targetOffset, float speed)
    {
        _target = target;
        _targetOffset = targetOffset;
        _speed = speed;
    }
}
