/*
 * Checkpoint with a required trigger zone, exposing an inspector-assigned Transform as its target.
 */
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[RequireComponent(typeof(TriggerZone))]
public class Checkpoint : MonoBehaviour
{
	[SerializeField] private Transform _target;

	public Transform Target => _target;
}
