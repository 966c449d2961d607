using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Screen shortcuts shared by the game's controllers: whether the HUD is the screen on top, and the location
/// change that covers the current scene with its loading screen, loads the new scene and then shows the new
/// scene's screen.
/// </summary>
public static class ScreenHelper
{
	private const string LOG_TAG = "[ScreenHelper] ";

	/// <summary>The screen a scene holds to cover itself while the next scene loads.</summary>
	public const string LOADING_SCREEN_NAME = "ScreenLoading";

	/// <summary>
	/// True while the location's HUD is the screen on top: no popup over it and no other screen shown in its
	/// place. In the forest that is ScreenInRoom; in the nursery, where the nursery and Nature's Gift tutorial
	/// steps wait for it, ScreenNursery.
	/// </summary>
	public static bool _pHudOnTop
	{
		get
		{
			ScreenFacade screenFacade = Facades<ScreenFacade>.Instance;
			ScreenBase hud = ScreenInRoom._pInstance != null ? (ScreenBase)ScreenInRoom._pInstance : ScreenNursery._pInstance;
			return hud != null && screenFacade != null && screenFacade.IsScreenOnTop(hud);
		}
	}

	/// <summary>
	/// Shows the loading screen and loads the scene; onSceneLoaded runs once the scene's screens are
	/// registered, onComplete when the change is done.
	/// </summary>
	public static void ShowLoadingScreenAndLoadScene(string sceneName, Action onSceneLoaded, Action onComplete)
	{
		ShowLoadingScreenLoadSceneAndShowScreen(sceneName, null, onSceneLoaded, onComplete);
	}

	/// <summary>
	/// As ShowLoadingScreenAndLoadScene, then shows the new scene's screen of that name before onComplete.
	/// </summary>
	public static void ShowLoadingScreenLoadSceneAndShowScreen(string sceneName, string screenName, Action onSceneLoaded, Action onComplete)
	{
		Debug.Log(LOG_TAG + "Loading scene " + sceneName + (string.IsNullOrEmpty(screenName) ? "" : ", then screen " + screenName));
		Runner._pInstance.StartCoroutine(LoadSceneRoutine(sceneName, screenName, onSceneLoaded, onComplete));
	}

	private static IEnumerator LoadSceneRoutine(string sceneName, string screenName, Action onSceneLoaded, Action onComplete)
	{
		// Cover the current scene, when it holds a loading screen, and give it a frame to show.
		ScreenFacade screenFacade = Facades<ScreenFacade>.Instance;
		if (screenFacade != null && screenFacade.GetScreen(LOADING_SCREEN_NAME) != null)
		{
			screenFacade.ShowScreen(LOADING_SCREEN_NAME, fadeToBlack: true);
			yield return null;
		}

		// The scene replaces the current one at the end of the frame; its facade registers the screens in its Start.
		bool isLoaded = false;
		Action<Scene, Scene> onActiveSceneChanged = (previous, loaded) => isLoaded |= loaded.name == sceneName;
		SceneManager.activeSceneChanged += onActiveSceneChanged;
		DefaultSceneLoader.LoadLevel(sceneName);
		while (!isLoaded)
		{
			yield return null;
		}
		SceneManager.activeSceneChanged -= onActiveSceneChanged;
		yield return null;

		screenFacade = Facades<ScreenFacade>.Instance;
		while (screenFacade != null && !screenFacade._pScreensRegistered)
		{
			yield return null;
			screenFacade = Facades<ScreenFacade>.Instance;
		}

		onSceneLoaded?.Invoke();

		if (!string.IsNullOrEmpty(screenName))
		{
			if (screenFacade != null)
			{
				screenFacade.ShowScreen(screenName);
			}
			else
			{
				Debug.LogError(LOG_TAG + "Scene " + sceneName + " has no ScreenFacade to show " + screenName);
			}
		}

		onComplete?.Invoke();
	}

	/// <summary>Runs the loading coroutines on an object that survives the scene change.</summary>
	private class Runner : MonoBehaviour
	{
		private static Runner _instance;

		public static Runner _pInstance
		{
			get
			{
				if (_instance == null)
				{
					GameObject go = new GameObject("ScreenHelper");
					DontDestroyOnLoad(go);
					_instance = go.AddComponent<Runner>();
				}
				return _instance;
			}
		}
	}
}
