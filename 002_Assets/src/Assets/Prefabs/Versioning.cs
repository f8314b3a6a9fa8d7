using System;
using System.Reflection;

/// <summary>
/// Version of the build.
/// </summary>
public static class Versioning
{
    public static class VersionInfo
    {
        public static string FullBuildVersion
        {
            get
            {
                Assembly assembly = typeof(Versioning).Assembly;
                AssemblyInformationalVersionAttribute info = (AssemblyInformationalVersionAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyInformationalVersionAttribute));
                // Falls back to the four-part assembly version when the informational version
                // attribute is missing or empty.
                if (info != null && !string.IsNullOrEmpty(info.InformationalVersion))
                {
                    return info.InformationalVersion;
                }

                return assembly.GetName().Version.ToString();
            }
        }
    }
}
