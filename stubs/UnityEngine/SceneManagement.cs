// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes registered by the host and loaded by name or build index.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        readonly SceneData _data;
        internal Scene(SceneData data) { _data = data; }
        internal SceneData Data { get { return _data; } }

        public string name { get { return _data != null ? _data.name : null; } }
        public int buildIndex { get { return _data != null ? _data.buildIndex : -1; } }
        public bool isLoaded { get { return _data != null && _data.loaded; } }
        /// <summary>
        /// Without scene data this gives an empty array, and an unloaded scene still gives its
        /// roots; Unity throws an ArgumentException for a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects() { return _data != null ? _data.roots.ToArray() : new GameObject[0]; }

        public static bool operator ==(Scene a, Scene b) { return a._data == b._data; }
        public static bool operator !=(Scene a, Scene b) { return a._data != b._data; }
        public override bool Equals(object other) { return other is Scene s && s._data == _data; }
        public override int GetHashCode() { return _data != null ? _data.GetHashCode() : 0; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(EngineHost.ActiveScene); }
        public static Scene GetSceneByName(string name) { return new Scene(EngineHost.LoadedScene(name)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { EngineHost.RequestLoad(sceneName, -1, mode, null); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { EngineHost.RequestLoad(null, sceneBuildIndex, mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return EngineHost.RequestLoad(sceneName, -1, mode, new AsyncOperation()); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return EngineHost.RequestLoad(null, sceneBuildIndex, mode, new AsyncOperation()); }
    }
}
