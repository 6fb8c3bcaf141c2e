/*
 * After the first scene loads, this settings asset initialises each serialized IRealtime. It then
 * hands itself to a nested MonoBehaviour singleton whose Update calls UpdateTime on every entry
 * each frame.
 */
using System;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingletonAttribute("Assets/Resources/Settings", false)]
public class RealtimeKeeper : ResourceSingleton<RealtimeKeeper>
{
	[NonSerialized] private long _timeSpentAwayInTicks;
	[SerializeField] private IRealtime[] _realtimes;

	public IRealtime[] Realtimes => _realtimes;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void InitialiseOnLoad()
	{
		Instance.Initialise();
	}

	private void Initialise()
	{		
		foreach (var realtime in _realtimes)
		{
			realtime.Initialise();
		}
		
		// Update reads Realtimes through this property, so it has to be assigned for the per-frame
		// ticking to work.
		RealTimeKeeperHelper.Instance.RealtimeKeeper = this;
	}

	private class RealTimeKeeperHelper : SingletonMonoBehaviour<RealTimeKeeperHelper>
	{
		public RealtimeKeeper RealtimeKeeper { private get; set; }

		private void Update()
		{
			foreach (var realtime in RealtimeKeeper.Realtimes)
			{
				realtime.UpdateTime();
			}
		}
	}
}
