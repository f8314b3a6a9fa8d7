// Stand-in for the CalmScript visual-scripting attributes: a node's menu path and description, a port's name and description, and ports that may stay null.
using System;

namespace CalmScript
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ScriptNodeAttribute : Attribute
    {
        public readonly string Path;
        public readonly string Description;
        public string UnityDocsFunction { get; set; }

        public ScriptNodeAttribute(string path, string description)
        {
            Path = path;
            Description = description;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ScriptPortAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Description;

        public ScriptPortAttribute(string name, string description)
        {
            Name = name;
            Description = description;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class AllowNullAttribute : Attribute
    {
    }
}
