// Part of the Unity engine stand-in: calls message methods (Awake, Update, SendMessage targets ...) by
// name on any access level, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Host
{
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();
        internal static bool Quitting;

        static MethodInfo[] Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo[] found))
                return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
                        list.Add(m);
            found = list.ToArray();
            cache[(type, name)] = found;
            return found;
        }

        internal static bool Has(object target, string name) { return Find(target.GetType(), name).Length > 0; }

        internal static bool Send(object target, string name, object value)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0)
                return false;
            Call(target, Pick(methods, value), value);
            return true;
        }

        internal static object Invoke(object target, string name, object value)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            return methods.Length == 0 ? null : Call(target, Pick(methods, value), value);
        }

        static MethodInfo Pick(MethodInfo[] methods, object value)
        {
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    return m;
            }
            foreach (MethodInfo m in methods)
                if (m.GetParameters().Length == 0)
                    return m;
            return methods[0];
        }

        static object Call(object target, MethodInfo m, object value)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { value ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
