/*
 * Central level-flow singleton. Initialise indexes every level of the world's collections by
 * UniqueId and restores the current level from the id saved in PlayerPrefs. Loading a level passes
 * lock checks, then LivesManager charges its cost; when lives fall short, the level is parked as
 * pending and started once the lives count rises. Scene switches run in coroutines that show an
 * interstitial or pause, add the loading scene, and activate the target when it is ready. While a
 * switch runs, _loadingLevel makes the public load calls return without doing anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class LevelManager : SingletonMonoBehaviour<LevelManager>
{
	#region Events

	public event Action OnLevelsInitialized;
	public event Action<LevelData> OnLevelWillLoad;
	public event Action<LevelCollection> OnLevelCollectionUnlocked;
	public event Action<LevelCollection> OnLevelCollectionCompleted;

	#endregion

	#region Serialized fields

	[SerializeField] private FailedAttemptToLoadLevelHandler _attemptingToPlayLockedLevelEvent;
	[SerializeField] private FailedAttemptToLoadLevelCollectionHandler _attemptingToPlayLockedCollectionEvent;

	#endregion

	#region Fields

	private LivesManager _livesManager;
	private WorldSettings _worldSettings;
	private LevelData _lastPlayedLevel;
	/// <summary>
	/// Level whose cost could not be paid. It is cleared by a successful LoadLevel or
	/// LoadPendingLifeLevel, or by ClearPendingLifeLevel.
	/// </summary>
	private LevelData _pendingLifeLevel;
	/// <summary>
	/// Set by the scene-switch coroutines before their first yield, so it is already true when the
	/// call that started them returns. It is cleared after activation is requested or on a download
	/// failure.
	/// </summary>
	private bool _loadingLevel;
	private AssetBundle _assetBundle;
	/// <summary>
	/// Lookup by UniqueId. When ids repeat, only the first level with that id is kept.
	/// </summary>
	private Dictionary<string, LevelData> _levels;
	private LevelAnalytics _levelAnalytics;

	#endregion

	#region Properties

	public bool Initialized { get; private set; }
	/// <summary>
	/// A one-shot skip: the next load coroutine skips the interstitial and sets this back to false.
	/// </summary>
	public bool HideNextLevelAd { get; set; }
	public LevelData CurrentLevelData { get; private set; }
	public LevelCollection CurrentLevelCollection { get; private set; }
	public List<LevelCollection> LevelCollections => _worldSettings.LevelCollections;
	public Dictionary<string, LevelData> Levels => _levels;
	public FailedAttemptToLoadLevelHandler AttemptingToPlayLockedLevelEvent => _attemptingToPlayLockedLevelEvent;

	public FailedAttemptToLoadLevelCollectionHandler AttemptingToPlayLockedCollectionEvent =>
		_attemptingToPlayLockedCollectionEvent;

	#endregion

	#region Public methods

	/// <summary>
	/// Retries the parked level; HandleOnLivesValueChanged calls it whenever lives rise. If lives
	/// are still short, ConsumeLevelCost fails again, fires the no-more-lives event, and the level
	/// stays pending.
	/// </summary>
	public void LoadPendingLifeLevel()
	{
		if (_loadingLevel)
			return;

		if (_pendingLifeLevel == null)
			return;

		// Check if the player has currently a life before attempting to play the pending level
		if (!_livesManager.ConsumeLevelCost(_pendingLifeLevel))
			return;

		// The pending level is cleared only after its cost is paid.
		CurrentLevelData = _pendingLifeLevel;
		_lastPlayedLevel = _pendingLifeLevel;
		_pendingLifeLevel = null;

		OnLevelWillLoad?.Invoke(CurrentLevelData);

		// Saving the id lets Initialise resume this level in the next session.
		PlayerPrefs.SetString("lastPlayedLevelId", CurrentLevelData.UniqueId);
		StartCoroutine(LoadLevelCoroutine(CurrentLevelData));
	}

	public void ClearPendingLifeLevel()
	{
		_pendingLifeLevel = null;
	}

	/// <summary>
	/// Unknown ids are ignored. Known ids go through every check of the LevelData overload.
	/// </summary>
	public void LoadLevel(string levelId, bool ignoreAd = false)
	{
		if (_loadingLevel)
			return;

		if (!_levels.ContainsKey(levelId))
			return;

		var level = _levels[levelId];
		LoadLevel(level, ignoreAd);
	}

	/// <summary>
	/// CompleteLevel advances CurrentLevelData, so after a completion this starts the following
	/// level.
	/// </summary>
	public void LoadCurrentLevel()
	{
		LoadLevel(CurrentLevelData);
	}

	/// <summary>
	/// Restarts the last level actually started, with no lock checks and no ConsumeLevelCost call,
	/// so no lives are charged.
	/// </summary>
	public void ReloadLevel()
	{
		if (_loadingLevel)
			return;

		if (_lastPlayedLevel == null)
			return;

		// In iron sight the player can reload a level.
		_levelAnalytics.LogLevelReplay(_lastPlayedLevel);

		CurrentLevelData = _lastPlayedLevel;
		// Looked up again because CompleteLevel may have moved CurrentLevelCollection on to the
		// next collection.
		CurrentLevelCollection = GetLevelCollection(_lastPlayedLevel);
		OnLevelWillLoad?.Invoke(CurrentLevelData);

		PlayerPrefs.SetString("lastPlayedLevelId", CurrentLevelData.UniqueId);
		StartCoroutine(LoadLevelCoroutine(CurrentLevelData));
	}

	public void CompleteLevel()
	{
		if (CurrentLevelCollection == null)
			return;

		// Captured beforehand so the completed event fires only on the call that first completes
		// the collection.
		var wasCompleted = CurrentLevelCollection.Completed;

		CurrentLevelCollection.CompleteLevel(CurrentLevelData);

		if (CurrentLevelCollection.LastLevel == CurrentLevelData)
		{
			if (!wasCompleted && CurrentLevelCollection.Completed)
				OnLevelCollectionCompleted?.Invoke(CurrentLevelCollection);

			// With collections A, B and C, finishing B's last level moves on to C. Finishing C's
			// last level keeps C, because GetNextLevelCollection returns the current collection at
			// the end of the list.
			CurrentLevelCollection = GetNextLevelCollection();
		}

		if (CurrentLevelData == null)
			return;

		// Taken from whichever collection is current now, which after the switch above may be the
		// next collection.
		var nextLevelData = CurrentLevelCollection.GetNextLevel(CurrentLevelData);
		CurrentLevelCollection.UnlockLevel(nextLevelData);
		CurrentLevelData = nextLevelData;

		PlayerPrefs.SetString("lastPlayedLevelId", nextLevelData.UniqueId);
	}

	/// <summary>
	/// Null or already unlocked collections are skipped, so the unlocked event fires only for a
	/// collection that was locked.
	/// </summary>
	public void UnlockLevelCollection(LevelCollection levelCollection)
	{
		if (levelCollection == null)
			return;

		if (!levelCollection.Locked)
			return;

		levelCollection.Unlock();

		OnLevelCollectionUnlocked?.Invoke(levelCollection);
	}

	/// <summary>
	/// Returns the collection after the current one in WorldSettings order. It returns the current
	/// one when that is last or not in the list, and null only when there is no current collection.
	/// </summary>
	public LevelCollection GetNextLevelCollection()
	{
		if (CurrentLevelCollection == null)
			return null;

		for (var i = 0; i < _worldSettings.LevelCollections.Count; i++)
		{
			if (_worldSettings.LevelCollections[i] != CurrentLevelCollection)
				continue;

			if (i == _worldSettings.LevelCollections.Count - 1)
				break;

			return _worldSettings.LevelCollections[i + 1];
		}

		return CurrentLevelCollection;
	}

	public void LoadMainMenu()
	{
		if (_loadingLevel)
			return;

		var sceneIndex = (int)_worldSettings.MainMenu;

		_levelAnalytics.LogReturnToMenu();

		StartCoroutine(LoadSceneCoroutine(sceneIndex));
	}

	#endregion

	#region SingletonMonoBehaviour implementation

	/// <summary>
	/// Needs the LivesManager and LevelAnalytics singletons, and at least one collection holding at
	/// least one level, because the fallback below reads element 0 of both.
	/// </summary>
	protected override void Initialise()
	{
		_livesManager = SingletonMonoBehaviour<LivesManager>.Instance;
		_worldSettings = ResourceSingleton<WorldSettings>.Instance;
		_levelAnalytics = SingletonMonoBehaviour<LevelAnalytics>.Instance;

		_livesManager.OnLivesValueChanged += HandleOnLivesValueChanged;

		_levels = new Dictionary<string, LevelData>();

		var lastPlayedId = PlayerPrefs.GetString("lastPlayedLevelId", string.Empty);

		foreach (var levelCollection in _worldSettings.LevelCollections)
		{
			// Each collection is initialised before its levels are read.
			levelCollection.Initialize();

			foreach (var level in levelCollection.Levels)
			{
				if (!_levels.ContainsKey(level.UniqueId))
					_levels.Add(level.UniqueId, level);

				// The loop does not stop at a match, so if the saved id occurs in several
				// collections, the last one scanned becomes current.
				if (!level.UniqueId.Equals(lastPlayedId))
					continue;

				CurrentLevelData = level;
				CurrentLevelCollection = levelCollection;
			}
		}

		// Sets the first level as the last played
		if (CurrentLevelCollection == null || CurrentLevelData == null)
		{
			// Sets the first level collection as the current one, this collection should be unlocked
			CurrentLevelCollection = _worldSettings.LevelCollections[0];
			CurrentLevelData = CurrentLevelCollection.Levels[0];
		}

		Initialized = true;
		OnLevelsInitialized?.Invoke();
	}

	protected override void CleanUp()
	{
		if (_livesManager != null)
			_livesManager.OnLivesValueChanged -= HandleOnLivesValueChanged;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Checks the current collection first, so CurrentLevelCollection must be set. It then returns
	/// the first collection in WorldSettings order that holds the level, or null.
	/// </summary>
	private LevelCollection GetLevelCollection(LevelData levelData)
	{
		if (CurrentLevelCollection.Levels.Contains(levelData))
			return CurrentLevelCollection;

		foreach (var levelCollection in LevelCollections)
		{
			if (!levelCollection.Levels.Contains(levelData))
				continue;

			return levelCollection;
		}

		return null;
	}

	/// <summary>
	/// Checks run in this order: null, level lock, collection lock, then lives. Only a successful
	/// charge updates the current level and starts the load.
	/// </summary>
	public void LoadLevel(LevelData levelData, bool ignoreAd = false)
	{
		if (_loadingLevel)
			return;

		if (levelData == null)
			return;

		if (levelData.Locked)
		{
			_attemptingToPlayLockedLevelEvent.Invoke(levelData);
			return;
		}

		var levelCollection = GetLevelCollection(levelData);

		if (levelCollection == null)
			return;

		if (levelCollection.Locked)
		{
			_attemptingToPlayLockedCollectionEvent.Invoke(levelCollection);
			return;
		}

		if (!_livesManager.ConsumeLevelCost(levelData))
		{
			// The level is parked here, and HandleOnLivesValueChanged retries it when lives rise.
			_pendingLifeLevel = levelData;
			return;
		}

		_pendingLifeLevel = null;
		_lastPlayedLevel = levelData;

		CurrentLevelData = levelData;
		CurrentLevelCollection = levelCollection;

		OnLevelWillLoad?.Invoke(CurrentLevelData);

		PlayerPrefs.SetString("lastPlayedLevelId", levelData.UniqueId);
		StartCoroutine(LoadLevelCoroutine(levelData, ignoreAd));
	}

	private IEnumerator LoadLevelCoroutine(LevelData levelData, bool ignoreAd = false)
	{
		// wait stays true only when the ad is skipped; in that case the one-second realtime pause
		// takes the place of the interstitial.
		var wait = true;

		if (!HideNextLevelAd && !ignoreAd)
		{
			wait = false;
			AdvertManager.Instance.ShowInterstitial(false);
		}
		else
		{
			HideNextLevelAd = false;
		}

		_loadingLevel = true;

		// Loaded additively so it appears over the current scene. The later single-mode load of
		// the target replaces all loaded scenes, including this one.
		yield return SceneManager.LoadSceneAsync(ResourceSingleton<WorldSettings>.Instance.LoadingScene,
			LoadSceneMode.Additive);

		AsyncOperation sceneLoading;

		if (levelData.IsRemote)
		{
			Debug.Log($"Downloading remote file at {levelData.AssetBundleUrl}");

			// Starts downloading the remote asset, version is hardcoded to 1.
			using var www = UnityWebRequest.GetAssetBundle(levelData.AssetBundleUrl, 1, uint.MinValue);
			yield return www.Send();

			if (www.isError)
			{
				Debug.Log($"Download failed {www.error}");
				_loadingLevel = false;
				// Cleared before falling back to the main menu, and that coroutine sets it again.
				StartCoroutine(LoadSceneCoroutine(_worldSettings.MainMenu));
				yield break;
			}

			// Only one downloaded bundle is kept: the previous one is unloaded together with its
			// loaded assets.
			if (_assetBundle != null)
				_assetBundle.Unload(true);

			_assetBundle = DownloadHandlerAssetBundle.GetContent(www);

			if (_assetBundle == null || !_assetBundle.isStreamedSceneAssetBundle)
			{
				Debug.Log("Bundle null or not scene");
				_loadingLevel = false;
				StartCoroutine(LoadSceneCoroutine(_worldSettings.MainMenu));
				yield break;
			}

			var scenePaths = _assetBundle.GetAllScenePaths();
			// Only the bundle's first scene is used. For example, a path ending in Level3.unity
			// gives the scene name Level3.
			var sceneName = System.IO.Path.GetFileNameWithoutExtension(scenePaths[0]);

			sceneLoading = SceneManager.LoadSceneAsync(sceneName);
		}
		else
		{
			sceneLoading = SceneManager.LoadSceneAsync(levelData.BuildIndex);
		}

		// With activation held back, progress stops at 0.9 once loading is done, which is the
		// point the loop below waits for.
		sceneLoading.allowSceneActivation = false;

		while (sceneLoading.progress < 0.9f)
			yield return null;

		if (wait)
			yield return new WaitForSecondsRealtime(1f);

		// Resets the time scale so the new scene starts at normal speed, whatever the previous
		// scene left it at.
		Time.timeScale = 1f;
		sceneLoading.allowSceneActivation = true;
		_loadingLevel = false;
	}

	/// <summary>
	/// Same sequence as LoadLevelCoroutine, for a scene build index. LoadMainMenu and the
	/// download-failure fallback use it.
	/// </summary>
	private IEnumerator LoadSceneCoroutine(int sceneIndex, bool ignoreAd = false)
	{
		var wait = true;

		if (!HideNextLevelAd && !ignoreAd)
		{
			wait = false;
			AdvertManager.Instance.ShowInterstitial(false);
		}
		else
		{
			HideNextLevelAd = false;
		}

		_loadingLevel = true;

		yield return SceneManager.LoadSceneAsync(ResourceSingleton<WorldSettings>.Instance.LoadingScene,
			LoadSceneMode.Additive);

		var sceneLoading = SceneManager.LoadSceneAsync(sceneIndex);
		sceneLoading.allowSceneActivation = false;

		while (sceneLoading.progress < 0.9f)
			yield return null;

		if (wait)
			yield return new WaitForSecondsRealtime(1f);

		Time.timeScale = 1f;
		sceneLoading.allowSceneActivation = true;
		_loadingLevel = false;
	}

	private void HandleOnLivesValueChanged(int previousLives, int currentLives)
	{
		// Only increases retry the pending level. AddLives raises lives one step at a time, so any
		// step can start it.
		if (currentLives > previousLives)
		{
			LoadPendingLifeLevel();
		}
	}

	#endregion
}
