// Stand-in for Unity: UnityEngine.SceneManagement (scenes registered by the host, loaded at the end of a frame).
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        // Like Unity, the scene is swapped in at the end of the current frame.
        public static void LoadScene(string sceneName)
        {
            if (Check(sceneName)) Engine.QueueLoad(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => Check(sceneName) ? Engine.QueueLoad(sceneName) : null;

        public static Scene GetActiveScene() => new Scene(Engine.activeScene);

        static bool Check(string sceneName)
        {
            if (Engine.HasScene(sceneName)) return true;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return false;
        }
    }
}
