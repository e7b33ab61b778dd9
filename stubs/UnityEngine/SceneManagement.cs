// Stand-in for Unity's scene management (UnityEngine.SceneManagement): loading scenes from the
// host's build list and scene content, additive and single loads, unloading and the active scene.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        public string name;
        public bool isLoaded = true;
    }

    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
        public bool isLoaded => data != null && data.isLoaded;
    }

    /// <summary>Loads and unloads finish at once.</summary>
    public class AsyncOperation { }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < StandIn.BuildScenes.Count ? StandIn.BuildScenes[buildIndex] : "";
    }

    public static class SceneManager
    {
        static readonly List<SceneData> _loaded = new List<SceneData>();
        static SceneData _active;
        static readonly SceneData _dontDestroy = new SceneData { name = "DontDestroyOnLoad" };

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void ResetScenes()
        {
            _loaded.Clear();
            _active = null;
            sceneLoaded = null;
        }

        internal static SceneData SceneForNewObject()
        {
            if (_active == null)
            {
                _active = new SceneData { name = "Untitled" };
                _loaded.Add(_active);
            }
            return _active;
        }

        internal static void MoveToDontDestroy(GameObject root) => root.scene = _dontDestroy;

        public static Scene GetActiveScene() => new Scene { data = _active };
        public static Scene GetSceneByName(string name) => new Scene { data = _loaded.FirstOrDefault(s => s.name == name) };

        /// <summary>An invalid scene, such as one GetSceneByName did not find, throws.</summary>
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null) throw new System.ArgumentException("SetActiveScene: invalid scene");
            if (!scene.isLoaded) return false;
            _active = scene.data;
            return true;
        }

        static string NameOf(string path) => Path.GetFileNameWithoutExtension(path);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The load finishes before this returns, sceneLoaded included, whereas Unity completes
            // it on the next frame.
            Load(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= StandIn.BuildScenes.Count)
            {
                Debug.LogError("Cannot load scene: invalid build index " + sceneBuildIndex);
                return;
            }
            Load(NameOf(StandIn.BuildScenes[sceneBuildIndex]), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            LoadScene(sceneBuildIndex, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var s = _loaded.FirstOrDefault(x => x.name == sceneName);
            // The last loaded scene can be unloaded here, unlike Unity, which does not allow it.
            if (s != null) Unload(s);
            return new AsyncOperation();
        }

        static void Unload(SceneData s)
        {
            foreach (var go in StandIn.ObjectsOf(s).Where(g => g.transform.parent == null)) Object.Destroy(go);
            s.isLoaded = false;
            _loaded.Remove(s);
            if (_active == s) _active = _loaded.FirstOrDefault();
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (name == null || !StandIn.BuildScenes.Any(p => NameOf(p) == name) && !StandIn.SceneContent.ContainsKey(name))
            {
                Debug.LogError("Cannot load scene '" + name + "': it is not in the build");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var s in _loaded.ToList()) Unload(s);
            var scene = new SceneData { name = name };
            _loaded.Add(scene);
            var previous = _active;
            _active = scene;
            if (StandIn.SceneContent.TryGetValue(name, out var content)) content();
            if (mode == LoadSceneMode.Additive && previous != null && previous.isLoaded) _active = previous;
            sceneLoaded?.Invoke(new Scene { data = scene }, mode);
        }
    }
}
