/*
 * Downloads a level's asset bundle from its URL with UnityWebRequest and keeps at most one bundle
 * loaded at a time. The current bundle and its URL are shared state, so a second request for the
 * same URL returns at once. LoadAssetBundleForScene must run as a coroutine (for example through
 * StartCoroutine) so that its yield waits for the request to finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;

/// <summary>
/// Handles the loading of scenes in the game.
/// </summary>
public class AssetBundleManager : SingletonMonoBehaviour<AssetBundleManager>
{
    private string _loadedBundleUrl;
    private AssetBundle _loadedBundle;

    private Dictionary<string, AssetBundle> _downloadedBundles;

    protected override void Initialise()
    {
        base.Initialise();
    }

    protected override void CleanUp()
    {
        base.CleanUp();
    }

    public IEnumerator LoadAssetBundleForScene(LevelData levelData)
    {
        // A null stored URL and a null level URL also count as equal here.
        if (string.Equals(_loadedBundleUrl, levelData.AssetBundleUrl))
        {
            Debug.Log("Asset bundle " + levelData.AssetBundleUrl + " already loaded");
            yield break;
        }
        
        Debug.Log("Downloading remote file at "+levelData.AssetBundleUrl);
        using UnityWebRequest bundleRequest = UnityWebRequest.GetAssetBundle(levelData.AssetBundleUrl, 1, 0);
        yield return bundleRequest.Send();

        if (bundleRequest.isError)
        {
            Debug.Log("Download failed " + bundleRequest.error);
            yield break;
        }
        
        // The old bundle is unloaded only after a new download succeeds, so a failed download
        // keeps the previous bundle loaded.
        if (_loadedBundle != null)
        {
            _loadedBundle.Unload(true);
        }
        
        _loadedBundle = DownloadHandlerAssetBundle.GetContent(bundleRequest);
        // The URL is stored before the content check, so a later call with the same URL returns at
        // the first check even if this bundle was null or not a scene bundle.
        _loadedBundleUrl = levelData.AssetBundleUrl;
        
        if (_loadedBundle == null || !_loadedBundle.isStreamedSceneAssetBundle)
        {
            Debug.Log("Bundle null or not scene");
            yield break;
        }

        string[] scenePaths = _loadedBundle.GetAllScenePaths();
        // Only the first scene path is used; for example "Assets/Scenes/Level1.unity" gives
        // "Level1".
        string sceneName = System.IO.Path.GetFileNameWithoutExtension(scenePaths[0]);
    }
}
