/*
 * Places a target along the line between a backward and a forward marker by percentage. A jump is
 * a 2D offset tweened out to a set value and back to zero, and a flag blocks overlapping jumps.
 */
using DG.Tweening;
using UnityEngine;

public class BikerPositionAnimations : MonoBehaviour
{
	[SerializeField]
	private Transform _target;

	[SerializeField]
	private Transform _forwardAnimationTarget;

	[SerializeField]
	private Transform _backwardAnimationTarget;

	[SerializeField]
	private Vector2 _jumpAnimationTarget;

	[SerializeField]
	private float _jumpAnimationDuration;

	[SerializeField]
	private float _jumpRestorationDuration;

	private bool _isJumping;

	private Vector3 _offset;

	public void UpdatePositionsWithPercentage(float percentage)
	{
		// The jump offset is applied only here, so it shows on the next percentage update rather
		// than moving the target directly.
		_target.position = Vector3.Lerp(_backwardAnimationTarget.position, _forwardAnimationTarget.position, percentage) + _offset;
	}

	public void AnimateJump()
	{
		Debug.Log("JUM ANIM");
		if (_isJumping)
		{
			return;
		}
		_isJumping = true;

		DOTween.To(() => (Vector2)_offset, (Vector2 x) => _offset = x, _jumpAnimationTarget, _jumpAnimationDuration).OnComplete(RestoreOriginalPosition);
	}

	private void RestoreOriginalPosition()
	{
		DOTween.To(() => (Vector2)_offset, (Vector2 x) => _offset = x, Vector2.zero, _jumpRestorationDuration).OnComplete(OnPositionRestored);
	}

	private void OnPositionRestored()
	{
		_isJumping = false;
	}
}
