// Stand-in for Unity's Resources, TextAsset and ScriptableObject (UnityEngine). Resources.Load reads the
// project's Resources folders (copied beside the build), then the build's own folder and assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Host;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }

    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] data) { this.data = data; }

        public string text { get { return Encoding.UTF8.GetString(data).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return data; } }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        public static readonly Dictionary<string, Object> BuildAssets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            foreach (string folder in Folders())
            {
                string dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
                if (!Directory.Exists(dir))
                    continue;
                string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
                // Files in the folders only ever load as a TextAsset, whatever their extension, so
                // asking for any other asset type skips them, unlike Unity, which imports
                // textures, prefabs and other types.
                if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
            }
            if (BuildAssets.TryGetValue(path, out Object asset) && systemTypeInstance.IsInstanceOfType(asset))
                return asset;
            return null;
        }

        static IEnumerable<string> Folders()
        {
            string project = Path.Combine(AppContext.BaseDirectory, "ProjectResources");
            if (Directory.Exists(project))
                foreach (string dir in Directory.GetDirectories(project, "Resources", SearchOption.AllDirectories).OrderBy(d => d))
                    yield return dir;
            if (Runtime.ResourcesFolder != null)
                yield return Runtime.ResourcesFolder;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Runtime.PersistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = new Dictionary<string, string>();
                    if (File.Exists(FilePath))
                        foreach (string line in File.ReadAllLines(FilePath))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0)
                                values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value)
        {
            Values[key] = value;
            // Every SetString writes the whole file at once, unlike Unity, which writes
            // PlayerPrefs to disk on Save or on quit.
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Runtime.PersistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }
}
