// Stand-in for Unity's QualitySettings, SystemInfo, RenderSettings and Gizmos (UnityEngine): settings are plain
// values, the device is a fixed Android handheld, and gizmos draw nothing.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int level = 3;

        /// <summary>
        /// The six level names are fixed here, while Unity returns the levels set up in the
        /// project's quality settings.
        /// </summary>
        public static string[] names { get { return (string[])levelNames.Clone(); } }
        public static float shadowDistance { get; set; } = 40f;
        public static int shadowCascades { get; set; } = 2;

        public static int GetQualityLevel() { return level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = Mathf.Clamp(index, 0, levelNames.Length - 1); }
    }

    public static class SystemInfo
    {
        static string uniqueId;

        public static string deviceModel { get { return "Android Stand-in Device"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int graphicsShaderLevel { get { return 45; } }
        public static string operatingSystem { get { return "Android OS 10 / API-29 (stand-in)"; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        public static int systemMemorySize { get { return 4096; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (uniqueId == null)
                    uniqueId = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
                return uniqueId;
            }
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
