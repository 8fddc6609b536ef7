// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are not written, so a loaded scene holds only
// what its loader creates. Loading destroys what is not DontDestroyOnLoad, makes the scene active and fires
// sceneLoaded at the end of the frame; LoadSceneAsync does the same through an AsyncOperation.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        internal const string DontDestroyOnLoadScene = "DontDestroyOnLoad";
        internal static string ActiveSceneName = "Boot";
        private static readonly List<string> buildOrder = new List<string>();
        private static readonly List<(string scene, AsyncOperation op)> loads = new List<(string, AsyncOperation)>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => MakeScene(ActiveSceneName);

        private static Scene MakeScene(string name)
        {
            if (!buildOrder.Contains(name)) buildOrder.Add(name);
            return new Scene(name, buildOrder.IndexOf(name));
        }

        public static void LoadScene(string sceneName) => loads.Add((sceneName, null));

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            loads.Add((sceneName, op));
            return op;
        }

        /// <summary>Asynchronous loads reach 0.9 one frame after they were asked for.</summary>
        internal static void AdvanceLoads()
        {
            foreach (var load in loads)
            {
                if (load.op != null) load.op.progressField = 0.9f;
            }
        }

        internal static void FinishLoads()
        {
            foreach (var load in loads.ToArray())
            {
                if (load.op != null && (load.op.progressField < 0.9f || !load.op.allowSceneActivation)) continue;
                loads.Remove(load);
                foreach (GameObject go in EngineHost.AllGameObjects())
                {
                    if (go.transform.parent == null && go.sceneName != DontDestroyOnLoadScene) EngineHost.DestroyNow(go);
                }
                ActiveSceneName = load.scene;
                if (load.op != null)
                {
                    load.op.progressField = 1f;
                    load.op.done = true;
                }
                Debug.Log("Scene loaded: " + load.scene);
                sceneLoaded?.Invoke(MakeScene(load.scene), LoadSceneMode.Single);
            }
        }

        internal static void Reset()
        {
            ActiveSceneName = "Boot";
            loads.Clear();
            sceneLoaded = null;
        }
    }
}
