// Part of the Unity engine stand-in: the loaded scenes, the active one, and the DontDestroyOnLoad scene.
using System.Collections.Generic;

namespace UnityEngine.Host
{
    class SceneData
    {
        static int nextHandle = 1;
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        internal static SceneData Active, Loading, DontDestroy;

        internal readonly int handle = nextHandle++;
        internal string name;
        internal int buildIndex;

        internal static void Reset()
        {
            Loaded.Clear();
            DontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
            Active = new SceneData { name = "", buildIndex = -1 };
            Loading = null;
        }
    }
}
