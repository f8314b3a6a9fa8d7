// Stand-in for the CalmScript visual-scripting nodes: the node base class and the action node that the graph runtime executes,
// with the graph runtime's part of wiring a value into an input port and reading an output port, by the port's name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CalmScript
{
    public abstract class ScriptNode
    {
        public string Name
        {
            get
            {
                var node = (ScriptNodeAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ScriptNodeAttribute));
                return node != null ? node.Path : GetType().Name;
            }
        }

        public void SetInput(string port, object value)
        {
            object p = Port(port);
            (p.GetType().GetProperty("Values") ?? p.GetType().GetProperty("Value")).SetValue(p, value);
        }

        public object GetOutput(string port)
        {
            object p = Port(port);
            return p.GetType().GetProperty("Value").GetValue(p);
        }

        public Type InputType(string port)
        {
            object p = Port(port);
            return (p.GetType().GetProperty("Values") ?? p.GetType().GetProperty("Value")).PropertyType;
        }

        public IEnumerable<string> OutputPorts()
        {
            return Ports().Where(f => f.Key.FieldType.IsGenericType && f.Key.FieldType.GetGenericTypeDefinition() == typeof(OutputPort<>)).Select(f => f.Value);
        }

        object Port(string name)
        {
            foreach (var f in Ports())
                if (f.Value == name)
                    return f.Key.GetValue(this);
            throw new ArgumentException("No port " + name + " on " + Name);
        }

        IEnumerable<KeyValuePair<FieldInfo, string>> Ports()
        {
            for (Type t = GetType(); t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var port = (ScriptPortAttribute)Attribute.GetCustomAttribute(f, typeof(ScriptPortAttribute));
                    if (port != null)
                        yield return new KeyValuePair<FieldInfo, string>(f, port.Name);
                }
        }

        protected void LogError(string message)
        {
            UnityEngine.Debug.LogError(Name + ": " + message);
        }
    }

    public abstract class ScriptAction : ScriptNode
    {
        public bool IsDone { get; private set; }

        public void Execute()
        {
            IsDone = false;
            OnExecuted();
        }

        protected virtual void OnExecuted()
        {
            SetAsDone();
        }

        protected void SetAsDone()
        {
            IsDone = true;
        }
    }
}
