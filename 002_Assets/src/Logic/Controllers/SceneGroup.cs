/*
 * Keeps a static registry of live scene-group roots, which join in Awake and leave in OnDestroy.
 * Callers find a group by name, then find a descendant by a slash-separated path of child names. A
 * group's name is its groupName field, or its GameObject name when that field is empty.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Marks the root of a loaded scene group, and finds objects inside it.
/// </summary>
public class SceneGroup : MonoBehaviour
{
    private static List<SceneGroup> loadedGroups = new List<SceneGroup>();

    public string groupName;

    private string GroupName
    {
        get { return string.IsNullOrEmpty(groupName) ? name : groupName; }
    }

    public static SceneGroup FindGroup(string groupName)
    {
        // Walks backwards so destroyed entries can be removed in place, and so the most recently
        // registered group wins when names repeat.
        for (int i = loadedGroups.Count - 1; i >= 0; i--)
        {
            SceneGroup group = loadedGroups[i];
            // A destroyed Unity object compares equal to null here.
            if (group == null)
            {
                loadedGroups.RemoveAt(i);
            }
            else if (group.GroupName == groupName)
            {
                return group;
            }
        }

        return null;
    }

    public static bool TryFindGroup(string groupName, out SceneGroup group)
    {
        group = FindGroup(groupName);
        return group != null;
    }

    /// <summary>
    /// Finds an object of the group by its path, starting with the group root's name (or below it).
    /// </summary>
    public bool TryFindObject(string path, out GameObject gameObj)
    {
        gameObj = null;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        string[] names = path.Split('/');
        Transform current = transform;
        // Example: with root "Forest", both "Forest/Trees/Oak" and "Trees/Oak" resolve to the same
        // object; each step matches direct children only.
        int start = (names[0] == name) ? 1 : 0;

        for (int i = start; i < names.Length && current != null; i++)
        {
            current = FindChild(current, names[i]);
        }

        if (current != null)
        {
            gameObj = current.gameObject;
        }

        return gameObj != null;
    }

    private static Transform FindChild(Transform parent, string childName)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == childName)
            {
                return child;
            }
        }

        return null;
    }

    void Awake()
    {
        if (!loadedGroups.Contains(this))
        {
            loadedGroups.Add(this);
        }
    }

    void OnDestroy()
    {
        loadedGroups.Remove(this);
    }
}
