// Stand-in for UnityEngine.SceneManagement.Scene: the one scene the stand-in player runs.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
        public string path => name;
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public int handle => name == null ? 0 : name.GetHashCode() | 1;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects() =>
            GameObject.AllGameObjects().Where(g => g.transform.parent == null && !g.m_DontDestroyOnLoad).ToArray();
    }
}
