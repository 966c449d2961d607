using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads a scene in place of the current one, optionally freeing the assets nothing uses any more.
/// </summary>
public static class DefaultSceneLoader
{
	public static void LoadLevel(string sceneName, bool unloadUnused = false, bool unloadResources = false)
	{
		SceneManager.LoadScene(sceneName);
		if (unloadUnused || unloadResources)
		{
			Resources.UnloadUnusedAssets();
		}
	}
}
