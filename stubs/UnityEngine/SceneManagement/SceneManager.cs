// Stand-in for Unity's SceneManager (UnityEngine.SceneManagement): scenes of the player's build loaded
// by index or name, single or additive, sync (next frame) or async, with the sceneLoaded event.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Host;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal SceneData data;

        public string name { get { return data?.name; } }
        public int buildIndex { get { return data == null ? -1 : data.buildIndex; } }
        public bool isLoaded { get { return data != null && SceneData.Loaded.Contains(data); } }
        public int handle { get { return data == null ? 0 : data.handle; } }
    }

    public static class SceneManager
    {
        class Request
        {
            public int index;
            public LoadSceneMode mode;
            public AsyncOperation op;
        }

        static readonly List<Request> requests = new List<Request>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings { get { return Runtime.SceneCount; } }

        public static Scene GetActiveScene() { return new Scene { data = SceneData.Active }; }

        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { LoadScene(IndexOf(sceneName), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(sceneBuildIndex, mode); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(IndexOf(sceneName), mode); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Queue(sceneBuildIndex, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Queue(IndexOf(sceneName), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(sceneBuildIndex, mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(IndexOf(sceneName), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            SceneData scene = SceneData.Loaded.FirstOrDefault(s => s.name == sceneName);
            if (scene != null)
            {
                // The scene is unloaded at once and the returned operation is already done, unlike
                // Unity, where unloading completes over later frames.
                Runtime.UnloadScene(scene);
                SceneData.Loaded.Remove(scene);
            }
            return new AsyncOperation { isDone = true };
        }

        static int IndexOf(string name)
        {
            for (int i = 0; i < Runtime.SceneCount; i++)
                if (Runtime.SceneName(i) == name || System.IO.Path.GetFileNameWithoutExtension(Runtime.SceneName(i)) == name)
                    return i;
            return -1;
        }

        static AsyncOperation Queue(int index, LoadSceneMode mode)
        {
            if (index < 0 || index >= Runtime.SceneCount)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            // Sync and async loads wait for the same ProcessLoads call and then finish entirely
            // within it, so an async load shows no gradual progress as it would in Unity.
            var request = new Request { index = index, mode = mode, op = new AsyncOperation() };
            requests.Add(request);
            return request.op;
        }

        public static void ProcessLoads()
        {
            Request[] now = requests.ToArray();
            requests.Clear();
            foreach (Request r in now)
                Load(r.index, r.mode, r.op);
        }

        public static void Load(int index, LoadSceneMode mode, AsyncOperation op = null)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in SceneData.Loaded.ToArray())
                    Runtime.UnloadScene(s);
                Runtime.UnloadScene(SceneData.Active);
                SceneData.Loaded.Clear();
            }
            var scene = new SceneData { name = Runtime.SceneName(index), buildIndex = index };
            SceneData.Loaded.Add(scene);
            if (mode == LoadSceneMode.Single || SceneData.Active.buildIndex < 0)
                SceneData.Active = scene;
            SceneData.Loading = scene;
            Runtime.BeginCreate();
            Runtime.BuildScene(index);
            SceneData.Loading = null;
            Runtime.EndCreate();
            if (op != null)
                op.isDone = true;
            sceneLoaded?.Invoke(new Scene { data = scene }, mode);
        }

        internal static void Clear()
        {
            requests.Clear();
            sceneLoaded = null;
        }
    }
}
