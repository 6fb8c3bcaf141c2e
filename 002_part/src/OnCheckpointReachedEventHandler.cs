/*
 * A serializable UnityEvent passing the sender component and the checkpoint-reached arguments.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class OnCheckpointReachedEventHandler : UnityEvent<Component, CheckpointReachedEventArgs> {}
