// Stand-in for Unity's SceneManager: scenes are built in code by the host, which registers one builder
// per scene name (stand-in only). A load destroys the objects not kept with DontDestroyOnLoad at the end
// of the frame, runs the builder, then sends OnLevelWasLoaded to the kept behaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
        public int buildIndex => SceneManager.BuildIndex(name);
        public bool isLoaded => name == SceneManager.ActiveSceneName;
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static readonly List<string> buildOrder = new List<string>();
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;
        static AsyncOperation pendingOperation;
        internal static string ActiveSceneName { get; private set; } = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in only: the host registers the code that builds a scene's objects, in build order.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
            builders[name] = builder;
        }

        internal static int BuildIndex(string name) => buildOrder.IndexOf(name);
        public static int sceneCountInBuildSettings => buildOrder.Count;

        internal static void ResetScenes() { ActiveSceneName = ""; pending = null; pendingOperation = null; }

        public static Scene GetActiveScene() => new Scene(ActiveSceneName);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!builders.ContainsKey(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return; }
            pending = sceneName;
        }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(buildOrder[sceneBuildIndex]);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation { progress = 0.9f };
            if (!builders.ContainsKey(sceneName)) { Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings."); return null; }
            PlayerLoop.Post(() => { pending = sceneName; pendingOperation = op; });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(buildOrder[sceneBuildIndex]);

        internal static void ProcessPendingLoad()
        {
            if (pending == null) return;
            if (pendingOperation != null && !pendingOperation.allowSceneActivation) return;
            string name = pending; var op = pendingOperation;
            pending = null; pendingOperation = null;
            Load(name);
            op?.SetDone();
        }

        /// <summary>Loads a scene at once (the host's first scene); the game's own loads wait for the end of the frame.</summary>
        public static void Load(string name)
        {
            foreach (var go in GameObject.All.Where(g => g.transform.parent == null && !g.Kept && !g.IsPrefab).ToArray()) Object.DestroyImmediate(go);
            var kept = GameObject.All.Where(g => g.transform.root.gameObject.Kept).ToArray();
            ActiveSceneName = name;
            Time.LevelLoaded();
            using (PlayerLoop.Batch()) builders[name]();
            int index = BuildIndex(name);
            foreach (var go in kept)
                if (!go.destroyed && go.activeInHierarchy) PlayerLoop.SendToObject(go, "OnLevelWasLoaded", index);
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
