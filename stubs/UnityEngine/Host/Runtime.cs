// Part of the Unity engine stand-in: the host's object registry and frame loop (the part of the Unity
// player that creates components, calls their messages and runs a frame). Driven by stubs/Player.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Host
{
    public static class Runtime
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Component> pending = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> destroyTimers = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<Object> assets = new HashSet<Object>();
        static int createDepth;
        static float fixedTime;

        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> Log = new List<string>();
        public static RuntimePlatform Platform = RuntimePlatform.Android;
        /// <summary>
        /// Defaults to the system temp folder, where Unity gives a per-application persistent
        /// folder.
        /// </summary>
        public static string PersistentDataPath = System.IO.Path.GetTempPath();
        public static string ResourcesFolder, ServerFolder;
        public static int ScreenWidth = 1024, ScreenHeight = 768;
        public static float ScreenDpi = 160f;
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        internal static event Action<float> EngineUpdate;
        public static readonly string[] LayerNames = new string[32];
        public static Action BeforeFrame;
        public static int SceneCount;
        public static Func<int, string> SceneName;
        public static Action<int> BuildScene;

        internal static SceneData CurrentScene { get { return SceneData.Loading ?? SceneData.Active; } }

        public static void Reset()
        {
            foreach (GameObject root in roots.Concat(assets.OfType<GameObject>()).ToArray())
                foreach (GameObject go in Walk(root).ToArray())
                {
                    go.destroyed = true;
                    foreach (Component c in go.components)
                        c.destroyed = true;
                }
            roots.Clear();
            pending.Clear();
            destroyQueue.Clear();
            destroyTimers.Clear();
            assets.Clear();
            createDepth = 0;
            fixedTime = 0f;
            QuitRequested = false;
            BeforeFrame = null;
            Coroutines.Clear();
            Invokes.Clear();
            SceneData.Reset();
            Time.Reset();
            Input.Reset();
            Messages.Quitting = false;
            Array.Clear(LayerNames, 0, LayerNames.Length);
            ScreenWidth = 1024;
            ScreenHeight = 768;
            SystemLanguage = SystemLanguage.English;
            InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            ResourcesFolder = ServerFolder = null;
            Physics.Reset();
            SceneManager.Clear();
            Log.Clear();
        }

        internal static void Register(GameObject go) { roots.Add(go); }

        public static void MarkAsset(GameObject go)
        {
            go.isAsset = true;
            roots.Remove(go);
            assets.Add(go);
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject go in Walk(root))
                    yield return go;
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (go.destroyed)
                yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                foreach (GameObject g in Walk(child.gameObject))
                    yield return g;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (GameObject go in SceneObjects().ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                        yield return mb;
        }

        public static void BeginCreate() { createDepth++; }

        public static void EndCreate()
        {
            if (--createDepth > 0)
                return;
            Component[] created = pending.ToArray();
            pending.Clear();
            foreach (Component c in created)
                if (!c.destroyed && c.gameObject.activeInHierarchy)
                    Awaken(c);
        }

        internal static void Created(Component c) { pending.Add(c); }

        static void Awaken(Component c)
        {
            if (!(c is Behaviour b))
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (b is MonoBehaviour)
                    Messages.Send(b, "Awake", null);
            }
            if (!b.destroyed && b.enabled && !b.onEnableCalled && b.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                if (b is MonoBehaviour)
                    Messages.Send(b, "OnEnable", null);
                else if (b is AudioSource source)
                    source.Enabled();
            }
        }

        static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled)
                return;
            b.onEnableCalled = false;
            if (b is MonoBehaviour)
                Messages.Send(b, "OnDisable", null);
        }

        public static void Deserialized(object target) { Cloner.Fill(target, 0); }

        public static void InitAsset(ScriptableObject so)
        {
            Messages.Send(so, "Awake", null);
            Messages.Send(so, "OnEnable", null);
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in Walk(go).ToArray())
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is Behaviour b) || b.destroyed)
                        continue;
                    if (nowActive && g.activeInHierarchy)
                        Awaken(b);
                    else if (!nowActive)
                    {
                        Disable(b);
                        if (b is MonoBehaviour mb)
                            Coroutines.StopAll(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObjectValue == null || !b.gameObject.activeInHierarchy)
                return;
            if (b.enabled)
                Awaken(b);
            else
                Disable(b);
        }

        internal static void DestroyLater(Object obj, float time) { destroyTimers.Add(new KeyValuePair<Object, float>(obj, time)); }
        internal static void DestroyAtEndOfFrame(Object obj) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    foreach (GameObject g in Walk(go).ToArray())
                        foreach (Component c in g.components.ToArray())
                            if (c is Behaviour b)
                                Disable(b);
                foreach (GameObject g in Walk(go).ToArray().Reverse())
                    foreach (Component c in g.components.ToArray())
                        DestroyComponent(c, false);
                foreach (GameObject g in Walk(go).ToArray())
                    g.destroyed = true;
                if (go.transform.parent != null)
                    go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
                assets.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted.");
                    return;
                }
                if (c is Behaviour b)
                    Disable(b);
                DestroyComponent(c, true);
            }
            else
            {
                if (obj is ScriptableObject)
                    Messages.Send(obj, "OnDestroy", null);
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool remove)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.awoken)
                    Messages.Send(mb, "OnDestroy", null);
            }
            c.destroyed = true;
            if (remove)
                c.gameObject.components.Remove(c);
        }

        public static void Frame(float dt)
        {
            Time.Advance(dt);
            SceneManager.ProcessLoads();
            BeforeFrame?.Invoke();
            Input.BeginFrame();
            // As in Unity, scripts enabled during the last frame get their Start before this frame's FixedUpdate and physics step.
            CallStarts();
            while (fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                fixedTime += Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Behaviours())
                    if (mb.started && mb.isActiveAndEnabled)
                        Messages.Send(mb, "FixedUpdate", null);
                Physics.Step(Time.fixedDeltaTime);
            }
            CallStarts();
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.isActiveAndEnabled)
                    Messages.Send(mb, "Update", null);
            EngineUpdate?.Invoke(Time.deltaTime);
            Invokes.Run();
            Coroutines.Run();
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.started && mb.isActiveAndEnabled)
                    Messages.Send(mb, "LateUpdate", null);
            // OnWillRenderObject is sent once a frame to each object with an enabled Renderer,
            // with no camera or visibility check; Unity sends it once for each camera that sees
            // the object.
            foreach (GameObject go in SceneObjects().ToArray())
                if (go.activeInHierarchy && go.components.Any(c => c is Renderer r && r.enabled))
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb && mb.isActiveAndEnabled)
                            Messages.Send(mb, "OnWillRenderObject", null);
            // Destroy takes effect only here, after OnWillRenderObject above, so objects destroyed
            // this frame still receive it; Unity finishes such destruction before rendering.
            EndOfFrame();
        }

        static void CallStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in Behaviours())
                {
                    if (mb.started || !mb.awoken || !mb.isActiveAndEnabled)
                        continue;
                    mb.started = true;
                    any = true;
                    if (Messages.Invoke(mb, "Start", null) is System.Collections.IEnumerator e)
                        Coroutines.Start(mb, e, "Start");
                }
            }
        }

        static void EndOfFrame()
        {
            foreach (var timer in destroyTimers.ToArray())
                if (timer.Value <= Time.time)
                {
                    destroyTimers.Remove(timer);
                    DestroyAtEndOfFrame(timer.Key);
                }
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        public static void SendToAll(string message, object value)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.gameObject.activeInHierarchy)
                    Messages.Send(mb, message, value);
        }

        public static void Quit()
        {
            Messages.Quitting = true;
            SendToAll("OnApplicationQuit", null);
        }

        internal static void UnloadScene(SceneData scene)
        {
            foreach (GameObject root in roots.Where(r => r.scene == scene).ToArray())
                DestroyNow(root);
        }
    }
}

namespace UnityEngine.Host
{
    public static class HostInput
    {
        public static void Pointer(bool down, Vector2 position, int touchCount) { Input.SetPointer(down, position, touchCount); }
        public static void Key(KeyCode key, bool down) { Input.SetKey(key, down); }
    }
}
