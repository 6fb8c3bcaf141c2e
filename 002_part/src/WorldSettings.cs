/*
 * Settings asset naming the main menu scene, the loading scene and the ordered level collections.
 */
using System.Collections.Generic;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.Data;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

[ResourceSingletonAttribute("Assets/Resources/Settings", false)]
public class WorldSettings : ResourceSingleton<WorldSettings>
{
	#region Serialized fields

	[SerializeField] private SceneField _mainMenu;
	[SerializeField] private SceneField _loadingScene;
	/// <summary>
	/// Order matters: LevelManager advances through collections in this order and defaults to the
	/// first level of the first collection.
	/// </summary>
	[SerializeField] private List<LevelCollection> _levelCollections;

	#endregion

	#region Public fields

	public SceneField MainMenu => _mainMenu;
	public SceneField LoadingScene => _loadingScene;

	public List<LevelCollection> LevelCollections
	{
		get => _levelCollections;
		set => _levelCollections = value;
	}

	#endregion
}
