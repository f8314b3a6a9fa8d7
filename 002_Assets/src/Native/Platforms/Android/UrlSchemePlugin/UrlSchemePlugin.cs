using UnityEngine;

namespace UrlSchemePlugin
{
    public class UrlScheme
    {
        const string UrlSchemePluginActivityPath = "com.galdevel.urlschemeplugin.UrlSchemePluginActivity";

        public static void Initialize()
        {
#if UNITY_EDITOR
            Debug.LogFormat("UrlScheme.Initialize: Currently does nothing in the Editor.");
#elif UNITY_WEBGL
            Debug.LogFormat("UrlScheme.Initialize: Currently disabled in WebGL.");
#elif UNITY_ANDROID
#else
            Debug.LogFormat("UrlScheme.Initialize: Not Implemented Exception");
#endif
        }

        /// <summary>
        /// Get the launcher message (things that the user wanted to launch).
        /// </summary>
        public static string GetLauncherMessage()
        {
#if UNITY_EDITOR
            return null;
#elif UNITY_WEBGL
            return null;
#elif UNITY_ANDROID
			AndroidJavaClass jc = new AndroidJavaClass(UrlSchemePluginActivityPath);
            string result = jc.CallStatic<string>("GetLauncherMessage");
            return result;
#else
            return null;
#endif
        }

        public static bool HasInstalled(string urlQuery)
        {
#if UNITY_EDITOR
            return false;
#elif UNITY_WEBGL
            return false;
#elif UNITY_ANDROID
			AndroidJavaClass jc = new AndroidJavaClass(UrlSchemePluginActivityPath);
			bool result = jc.CallStatic<bool>("IsInstalled", urlQuery);
            return result;
#else
            return false;
#endif
        }
        public static bool OpenLauncher(string urlQuery, string message)
        {
#if UNITY_EDITOR
            return false;
#elif UNITY_WEBGL
            return false;
#elif UNITY_ANDROID
            AndroidJavaClass jc = new AndroidJavaClass(UrlSchemePluginActivityPath);
            bool result = jc.CallStatic<bool>("OpenLauncher", urlQuery, message);
            return result;
#else
            return false;
#endif
        }
    }
}
