using System;
using UnityEngine;

namespace VelraVel.Common.Runtime.Attributes
{
	/// <summary>
	/// Tells a SingletonMonoBehaviour how to find or create its instance, in the order of
	/// SingletonTypePriority, and what happens to it when scenes load.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class SingletonAttribute : Attribute
	{
		public enum Type
		{
			ExistsInScene,
			LoadedFromResources,
			CreateOnNewGameObject
		}

		public SingletonAttribute(Type[] singletonTypePriority, bool destroyOnLoad = false, HideFlags hideFlags = HideFlags.None,
			bool overrideHideFlags = false, bool allowSetInstance = false, string resourcesLoadPath = "", bool destroyComponentOnly = false)
		{
			SingletonTypePriority = singletonTypePriority;
			DestroyOnLoad = destroyOnLoad;
			HideFlags = hideFlags;
			OverrideHideFlags = overrideHideFlags;
			AllowSetInstance = allowSetInstance;
			ResourcesLoadPath = resourcesLoadPath;
			DestroyComponentOnly = destroyComponentOnly;
		}

		public Type[] SingletonTypePriority { get; private set; }

		/// <summary>
		/// False keeps the instance's root across scene loads.
		/// </summary>
		public bool DestroyOnLoad { get; private set; }

		public HideFlags HideFlags { get; private set; }

		public bool OverrideHideFlags { get; private set; }

		public bool AllowSetInstance { get; private set; }

		/// <summary>
		/// Prefab path relative to a Resources folder, for Type.LoadedFromResources.
		/// </summary>
		public string ResourcesLoadPath { get; private set; }

		/// <summary>
		/// A duplicate removes only its component when its GameObject holds other components.
		/// </summary>
		public bool DestroyComponentOnly { get; private set; }
	}
}
