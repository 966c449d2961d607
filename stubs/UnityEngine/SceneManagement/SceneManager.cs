// Stand-in for UnityEngine.SceneManagement: loading a scene runs the builder that the start registered under its name.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene _active;

        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => _active;

        /// <summary>Loads at the end of the current frame (at once outside a frame): everything not kept by DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        internal static void OnSceneLoaded(Scene previous, string sceneName)
        {
            _active = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(previous, _active);
        }

        internal static void ResetEvents()
        {
            activeSceneChanged = null;
            _active = default;
        }
    }
}
