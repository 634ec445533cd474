// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes are not authored here (no scene files);
// loading a scene by name empties the current one (but what DontDestroyOnLoad kept) and raises sceneLoaded.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static Scene s_Active = new Scene("Main", 0);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => 1;
        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(int sceneBuildIndex) => LoadScene("Scene" + sceneBuildIndex, LoadSceneMode.Single, sceneBuildIndex);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName, mode, 0);

        private static void LoadScene(string sceneName, LoadSceneMode mode, int buildIndex)
        {
            var old = s_Active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in old.GetRootGameObjects()) Object.DestroyImmediate(root);
                sceneUnloaded?.Invoke(old);
                s_Active = new Scene(sceneName, buildIndex);
                activeSceneChanged?.Invoke(old, s_Active);
            }
            sceneLoaded?.Invoke(s_Active, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }
    }
}
