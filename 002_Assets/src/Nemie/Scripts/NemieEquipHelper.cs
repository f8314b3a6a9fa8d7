/*
 * Spawns copies of prefabs as children of a named slot under the sibling Nemie's transform, and
 * tracks them so they can be removed later. Start must run before EquipItem, because the slot
 * lookup uses the Nemie found there. Every clone goes into one list that the unequip methods
 * consult, so those methods destroy only objects that were spawned here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NemieEquipHelper : MonoBehaviour
{
	[System.Serializable]
	public class EquipPrefab
	{
		public string slotName;
		public GameObject prefab;
		public Vector3 localOffset = Vector3.zero;
	}

	private Nemie nemie;
	private List<GameObject> spawnedObjects = new List<GameObject>();
 
	void Start()
	{
		nemie = GetComponent<Nemie>();
	}
	
	public GameObject EquipItem(EquipPrefab equip)
	{
		if (equip.prefab != null)
		{
			// An empty slot name attaches the clone to the Nemie's root. A name whose search
			// returns null logs a warning and also falls back to the root.
			Transform t = string.IsNullOrEmpty(equip.slotName) ? nemie.transform : nemie.transform.Search(equip.slotName);
			
			if (t == null)
			{
				Debug.LogWarning("Unable to find the slotname [" + equip.slotName + "] on this nemie.", this);
				t = nemie.transform;
			}
			
			GameObject clone = GameObject.Instantiate(equip.prefab);
			// Transform local properties will be overridden by the 'parent' space, and we want to retain the prefabs
			// local values, to provide absolute values in the parent space.
			Vector3 localPosition = clone.transform.localPosition + equip.localOffset;
			Quaternion localRotation = clone.transform.localRotation; 
			Vector3 localScale = clone.transform.localScale; 
			
			clone.transform.parent = t;
			clone.transform.localPosition = localPosition;
			clone.transform.localRotation = localRotation; 
			clone.transform.localScale = localScale;
			
			// The returned clone is the handle that UnequipItem expects.
			spawnedObjects.Add(clone);
			return clone;
		}
		return null;
	}

	public void UnequipItem(GameObject item)
	{
		// Remove returns false for objects not spawned here or already removed, and those are left
		// alone. An entry already destroyed elsewhere is still taken off the list without a second
		// Destroy.
		if (spawnedObjects.Remove(item) && item != null)
			GameObject.Destroy(item);
	}

	public void UnequipItems(IEnumerable<GameObject> items)
	{
		foreach (var item in items)
			UnequipItem(item);
	}

	public void UnequipAllItems()
	{
		for (int i = 0; i < spawnedObjects.Count; i++)
		{
			if (spawnedObjects[i] != null)
				GameObject.Destroy(spawnedObjects[i]);
		}
		// The list is cleared after the loop so that entries already destroyed elsewhere are
		// dropped too.
		spawnedObjects.Clear();
	}
}
