// Stand-in for the Unity engine (UnityEngine.SceneManagement): the active scene and scene loads that clear the scene's objects; a plain engine, not a renderer.
using System;
using System.Linq;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex => -1;
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() =>
            Host.objects.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToArray();
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "title" };
        public static event Action<Scene, Scene> activeSceneChanged;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        // Destroys every root object not kept by DontDestroyOnLoad, then switches the active scene.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var go in active.GetRootGameObjects()) Host.DestroyNow(go);
            var old = active;
            active = new Scene { name = sceneName };
            activeSceneChanged?.Invoke(old, active);
            sceneLoaded?.Invoke(active, mode);
        }
    }
}
