// Stand-in for UnityEngine.SceneManagement.SceneManager: loads go through EngineHost (the host says how a scene is built).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            EngineHost.LoadScene(sceneName, null);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < EngineHost.BuildScenes.Count)
                LoadScene(EngineHost.BuildScenes[sceneBuildIndex]);
            else
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
        }

        // Done on a later frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            EngineHost.LoadScene(sceneName, op);
            return op;
        }
    }
}
