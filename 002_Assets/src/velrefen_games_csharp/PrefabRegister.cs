using System.Collections.Generic;
using UnityEngine;

// Helper class simply so that we can grab prefabs that was registered.
public class PrefabRegister : MonoBehaviour
{
	/// <summary>
	/// Static, so it is shared by every register and filled in Awake. Find returns null before that
	/// and for unknown names, and a later prefab with the same name replaces an earlier one.
	/// </summary>
	private static Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();

	public GameObject[] prefabs;

	private void Awake()
	{
		for (int i = 0;i < prefabs.Length;i++)
		{
			string prefabName = prefabs[i].name;

			prefabMap[prefabName] = prefabs[i];
		}
	}

	public static GameObject Find(string prefabName)
	{
		GameObject prefab;
		if (prefabMap.TryGetValue(prefabName, out prefab))
		{
			return prefab;
		}
		return null;
	}
}
