/*
 * A product that, when consumed, unlocks the level collection whose unique id equals the
 * configured id.
 */
using System;
using UnityEngine;

[Serializable]
public class UnlockLevelCollectionProductData : BaseProductData
{
	public string LevelCollectionId
	{
		get { return _levelCollectionId; }
	}

	[SerializeField]
	private string _levelCollectionId;

	protected override void Consume()
	{
		var levelManager = LevelManager.Instance;

		foreach (var levelCollection in levelManager.LevelCollections)
		{
			// Stops at the first match; if no collection matches, nothing is unlocked.
			if (levelCollection.UniqueId.Equals(_levelCollectionId))
			{
				levelManager.UnlockLevelCollection(levelCollection);
				return;
			}
		}
	}
}
