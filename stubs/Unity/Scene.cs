// Stand-in for the Unity engine (UnityEngine.SceneManagement): the active scene and scene loads that clear the scene's objects; a plain engine, not a renderer.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() =>
            Host.objects.Where(g => !g.destroyed && g.transform.parent == null && !g.dontDestroy).ToArray();
    }

    public static class SceneManager
    {
        private static Scene active = new Scene { name = "title" };

        public static Scene GetActiveScene() => active;

        // Destroys every root object not kept by DontDestroyOnLoad, then switches the active scene.
        public static void LoadScene(string sceneName)
        {
            foreach (var go in active.GetRootGameObjects()) Host.DestroyNow(go);
            active = new Scene { name = sceneName };
        }
    }
}
