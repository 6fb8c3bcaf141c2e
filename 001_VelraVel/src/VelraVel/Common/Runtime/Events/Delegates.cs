/*
 * Serializable UnityEvent subclasses, so each event signature can be a serialized field shown in
 * the Inspector; most of them pass the sending Component first.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace VelraVel.Common.Runtime.Events
{
	[Serializable]
	public class CollisionEventHandler : UnityEvent<Component, Collision>{}
	
	[Serializable]
	public class DeviceOrientationEventHandler : UnityEvent<DeviceOrientation> {}
	
	[Serializable]
	public class StandardEventHandler : UnityEvent<Component> {}
	
	[Serializable]
	public class TriggerColliderStateEventHandler : UnityEvent<Component, bool>{}
	
	[Serializable]
	public class TriggerEventHandler : UnityEvent<Component, Collider> {}
}
