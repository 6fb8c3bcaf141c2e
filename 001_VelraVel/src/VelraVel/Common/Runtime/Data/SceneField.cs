using System;
using UnityEngine;

namespace VelraVel.Common.Runtime.Data
{
	[Serializable]
	public class SceneField : ISerializationCallbackReceiver
	{
		[SerializeField]
		[HideInInspector]
		private int _sceneIndex;
		public int SceneIndex
		{
			get
			{
				return _sceneIndex;
			}
		}
		
		/// <summary>
		/// Do nothing because there is nothing need to be done
		/// </summary>
		public void OnBeforeSerialize(){}
		
		public void OnAfterDeserialize(){}

		/// <summary>
		/// Lets a SceneField stand in for its scene index. A null SceneField throws here.
		/// </summary>
		public static implicit operator int(SceneField sceneField)
		{
			return sceneField._sceneIndex;
		}
	}
}
