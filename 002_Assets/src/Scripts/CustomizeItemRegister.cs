/*
 * Fills a static name-to-prefab map from inspector-assigned prefabs on Awake, so name lookups work
 * from anywhere once any register has awakened; a later prefab with the same name replaces the
 * earlier one.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomizeItemRegister : MonoBehaviour {
    public GameObject[] registerPrefabs;
    static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    void Awake() {
        // Register prefabs by name
        foreach (var prefab in registerPrefabs) {
            if (prefab != null) {
                prefabs [prefab.name] = prefab;
            }
        }
    }

    public static GameObject FindPrefab(string prefabName) {
        GameObject result;
        if (prefabs.TryGetValue(prefabName, out result)) {
            return result;
        }
        return null;
    }
}
