// Part of the Unity engine stand-in: Instantiate. Clones a GameObject hierarchy (or a component's object,
// or a ScriptableObject) with its serialized fields, remapping references that point inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Host
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Action<Transform> place = null)
        {
            if (!original)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>();
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.CloneAsset() ?? (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                    Runtime.InitAsset(so);
                return copy;
            }
            Runtime.BeginCreate();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObject(source, map, pairs);
            clone.name = source.name + "(Clone)";
            if (parent != null)
                clone.transform.SetParent(parent, false);
            place?.Invoke(clone.transform);
            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
                Fill(pair.Value, 0);
            }
            Runtime.EndCreate();
            return (Object)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.tag = source.tag;
            go.layer = source.layer;
            go.SetActiveRaw(source.activeSelf);
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component copy = go.components.FirstOrDefault(x => x.GetType() == c.GetType() && !map.Values.Contains(x)) ?? go.AddComponent(c.GetType());
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in source.transform.children)
                CloneObject(child.gameObject, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        yield return f;
        }

        internal static bool Serializable(Type type)
        {
            // Every value type counts as serializable here, and an array or List of arrays or
            // Lists passes on its element's answer. Unity serializes only structs marked
            // Serializable besides its own built-in types, and skips nested arrays and lists.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Serializable(type.GetGenericArguments()[0]);
            return type.IsClass && type.IsSerializable && !type.IsGenericType && !type.IsAbstract && !(type.Namespace ?? "").StartsWith("System");
        }

        internal static void Fill(object target, int depth)
        {
            if (depth > 10)
                return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                Type type = f.FieldType;
                object value = f.GetValue(target);
                if (value == null && !typeof(Object).IsAssignableFrom(type))
                {
                    if (type == typeof(string))
                        value = "";
                    else if (type.IsArray)
                        value = Array.CreateInstance(type.GetElementType(), 0);
                    else
                        value = Activator.CreateInstance(type, true);
                    f.SetValue(target, value);
                }
                if (value is IList list && !(value is string))
                {
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    for (int i = 0; i < list.Count; i++)
                        if (list[i] == null && element.IsClass && !typeof(Object).IsAssignableFrom(element))
                            list[i] = element == typeof(string) ? "" : Activator.CreateInstance(element, true);
                    foreach (object item in list)
                        if (item != null && !(item is Object) && !(item is string) && !item.GetType().IsPrimitive && !item.GetType().IsEnum)
                            Fill(item, depth + 1);
                }
                else if (value != null && type.IsClass && !(value is Object) && !(value is string))
                    Fill(value, depth + 1);
            }
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        newArray.SetValue(Copy(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        newList.Add(Copy(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType || !Serializable(type))
                return value;
            object copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
