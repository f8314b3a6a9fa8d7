/*
 * Extension helpers that get or add a component, pick a random element, and search a transform's
 * descendants by name.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnityExtensions
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
            component = gameObject.AddComponent<T>();

        return component;
    }

    public static T GetOrAddComponent<T>(this Component component) where T : Component
    {
        return component.gameObject.GetOrAddComponent<T>();
    }

    /// <summary>
    /// When neither the object nor its children have the component, it is added to the object
    /// itself, not to a child.
    /// </summary>
    public static T GetOrAddComponentInChildren<T>(this Component component) where T : Component
    {
        T child = component.GetComponentInChildren<T>();
        if (child == null)
            child = component.gameObject.AddComponent<T>();

        return child;
    }

    public static T Random<T>(this T[] array)
    {
        // Null or empty input returns default(T), which is null for reference types.
        if (array == null || array.Length == 0)
            return default(T);

        // The integer Range excludes its upper bound, so the index stays within 0 to Length-1.
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static T Random<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);

        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static Transform Search(this Transform transform, string name)
    {
        return transform.Search(name, int.MaxValue);
    }

    // Depth-first search of the descendants; depth 1 searches the children only.
    public static Transform Search(this Transform transform, string name, int depth)
    {
        // Example with depth 2: the children are compared, and each child's children are searched
        // with depth 1. Each subtree is searched before the next sibling is checked, so a deeper
        // match under an earlier child beats a later child with that name.
        if (depth <= 0)
            return null;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.name == name)
                return child;

            Transform found = child.Search(name, depth - 1);
            if (found != null)
                return found;
        }

        return null;
    }
}
