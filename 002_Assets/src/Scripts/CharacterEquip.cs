/*
 * Builds a character's accessory objects from its customize data and keeps them in step with it.
 * Reload destroys every tracked accessory, fetches the data from a holder on this object or its
 * children (or else the parent or the parent's children), then spawns each equipped item's prefab
 * under the bone chosen by its type. Items of type "other" may carry conditionals; they are also
 * kept in an id-keyed map so EquipConditional, UnequipConditional and CheckConditionalItems can
 * add or remove them as define strings come and go without a full reload. Every spawned object
 * goes into one list, which DestroyItems empties.
 */
using UnityEngine;
using System.Collections.Generic;
using CalmScript;

public class CharacterEquip : MonoBehaviour {

    /// <summary>
    /// Optional effect spawned at the character when a reload changes its accessories; left null,
    /// no effect plays.
    /// </summary>
    public GameObject equipmentReloadParticlesPrefab;

    /// <summary>
    /// When set, conditional items are shifted, turned and lifted after spawning (see
    /// OnSpawedConditionalItem).
    /// </summary>
    public bool inToySelection { get; set; }
    /// <summary>
    /// Read by Reload and EquipConditional; GetCustomizeData only overwrites it when a holder is
    /// found, so a value set from outside survives when none exists.
    /// </summary>
    public CustomizeData ToyCustomize { get; set; }

    /// <summary>
    /// Every accessory object this component spawned or adopted; entries may already be destroyed,
    /// which DestroyItems tolerates.
    /// </summary>
    List<GameObject> equippedItems = new List<GameObject>();
    /// <summary>
    /// Item id to spawned object for conditional items, so an id is spawned at most once and can be
    /// removed when its conditionals stop matching.
    /// </summary>
    Dictionary<int, GameObject> conditionalItems = new Dictionary<int, GameObject>();
    public string toyType = "rallanor";

    /// <summary>
    /// Active define strings tested against item conditionals; a define added twice stays until
    /// removed twice, since List.Remove drops one occurrence.
    /// </summary>
    List<string> defines = new List<string>();

    /// <summary>
    /// Applied only in toy selection, to the spawned item's local position and rotation.
    /// </summary>
    Vector3 conditionalItemOffset = new Vector3(-0.55f, 0f, -0.33f);
    Quaternion conditionalItemRotation = Quaternion.Euler(90f, 0f, -180f);

    /// <summary>
    /// Awake precedes OnEnable, so the item table is loaded before the first Reload looks items up.
    /// </summary>
    void Awake() {
        CustomizeItems.Load();
    }

    /// <summary>
    /// Rebuilds accessories each time the object is enabled, picking up data changed while it was
    /// disabled.
    /// </summary>
    void OnEnable() {
        Reload();
    }

    /// <summary>
    /// GetComponentInChildren also checks this object itself, so a holder on the character or any
    /// child wins over one found through the parent.
    /// </summary>
    void GetCustomizeData() {
        // Get data from child
        var holder = GetComponentInChildren<CustomizeDataHolder>();
        if (holder == null && transform.parent != null) { // Get data from parent (used in farm)
            holder = transform.parent.GetComponentInChildren<CustomizeDataHolder>();
        }

        if (holder != null) {
            ToyCustomize = holder.Data;
        }
    }

    /// <summary>
    /// Maps an item type to the bone name the item is parented to. "hands" yields two names joined
    /// by ';', which Reload splits so the prefab is spawned once per hand; "other" defers to the
    /// item's own slot, and an unknown type returns null so the caller logs a warning.
    /// </summary>
    string GetSlotNameByType(string toyType, string type, string otherSlot) {
        if (type == "hat") {
            return "Bip01 Hat";
        } else if (type == "gloria") {
            return "Bip01 Gloria";
        } else if (type == "face") {
            return "Bip01 Face";
        } else if (type == "back") {
            return "Bip01 Back";
        } else if (type == "neck") {
            return "Bip01 NeckSlot";
        } else if (type == "hands") {
            return "Bip01 L Mittens;Bip01 R Mittens";
        } else if (type == "mainhand") {
            return "Bip01 L Hold";
        } else if (type == "offhand") {
            return "Bip01 R Hold";
        } else if (type == "other") {
            return otherSlot;
        }
        return null;
    }

    /// <summary>
    /// Destroys every tracked accessory and also empties the conditional map. The returned count
    /// includes entries that were already destroyed, so Reload treats any previously tracked item
    /// as a change.
    /// </summary>
    public int DestroyItems() {
        int count = 0;
        foreach (var child in equippedItems) {
            if (child != null) {
                Destroy(child);
            }
            count++;
        }
        equippedItems.Clear();
        conditionalItems.Clear();
        return count;
    }

    /// <summary>
    /// Adopts existing children whose names start with the "CustomItem-" prefix that GetPrefab puts
    /// on every prefab name; Unity appends its clone suffix after the name, so spawned copies still
    /// match. Adopted objects are then removed by the next DestroyItems.
    /// </summary>
    public void FindEquippedItems() {
        // This is how we find customizable items we've added previously
        Transform[] allTransforms = GetComponentsInChildren<Transform>();
        foreach (var t in allTransforms) {
            if (t.name.StartsWith("CustomItem-")) {
                equippedItems.Add(t.gameObject);
            }
        }
    }

    // Destroy customizable accessories and re-build the character with current customize data
    public void Reload() {
        bool hasItem = true;
        // didChange turns true when anything was torn down or once any item reaches a valid slot;
        // it gates the particle effect.
        bool didChange = false;
        didChange |= DestroyItems() > 0;

        // Data is fetched after the teardown, so a character without a holder still loses its old
        // accessories but keeps the last ToyCustomize.
        GetCustomizeData();

        if (ToyCustomize != null) {
            // Instantiate prestored models
            var equipped = ToyCustomize.GetEquippedItems();
            foreach (var item in equipped) {
                // A conditional item whose conditionals fail against the current defines is
                // skipped here; EquipConditional can spawn it later when the matching define is
                // added.
                if (item.type == "other" && (conditionalItems.ContainsKey(item.id) || !item.CheckConditionals(defines.ToArray()))) {
                    // Already equipped and doesn't need to be reloaded, or not meeting conditionals
                    continue;
                }
                // Different item types have different prefab naming convention
                string prefabName = item.GetPrefab(toyType);
                if (prefabName != null) {
                    // Items need to be attached at different points of the character
                    string slotName = GetSlotNameByType(toyType, item.type, item.otherSlot);
                    if (slotName != null) {
                        // A single slot spawns one object; only objects of type "other" are
                        // entered in the conditional map, and only if spawning succeeded.
                        if (slotName.IndexOf(';') == -1) {
                            GameObject spawnedObj = SpawnItem(prefabName, slotName);
                            if (item.type == "other" && spawnedObj != null) {
                                conditionalItems.Add(item.id, spawnedObj);
                                OnSpawedConditionalItem(spawnedObj);
                            }
                        }
                        else {
                            // Multi-slot types spawn one copy per listed bone, e.g. "Bip01 L
                            // Mittens;Bip01 R Mittens" gives two objects, neither entered in the
                            // conditional map.
                            string[] slots = slotName.Split(new char[] { ';' });
                            foreach ( var slot in slots ) {
                                SpawnItem(prefabName, slot.Trim());
                            }
                        }
                        // A resolved slot counts as a change even if the prefab lookup inside
                        // SpawnItem then fails.
                        didChange |= hasItem;
                    }
                    else {
                        Debug.LogWarning("Unable to find slot name for item type: " + item.type);
                    }
                }
                else {
                    Debug.LogWarning("Could not find prefab name for item id: " + item.id);
                }
            }

            // The effect plays only when the data lists at least one item and either tracked
            // accessories existed before or a slot was resolved.
            if (equipped.Length > 0 && didChange && equipmentReloadParticlesPrefab != null) {
                var rotation = equipmentReloadParticlesPrefab.transform.rotation;
                // The effect is not parented; its spawn rotation is then replaced by the prefab's
                // own rotation, so only its position follows the character.
                var particles = Instantiate(equipmentReloadParticlesPrefab, transform.position, transform.rotation);
                particles.transform.localRotation = rotation;
            }
        }
    }

    /// <summary>
    /// Adds a define and spawns every equipped "other" item that now passes its conditionals and
    /// isn't already spawned, returning true if at least one object was created. Unlike Reload, it
    /// parents directly to the item's otherSlot.
    /// </summary>
    public bool EquipConditional(string define) {
        defines.Add(define);

        // Runs first because a new define can also disqualify items, e.g. an item with conditional
        // "!swim" is destroyed when "swim" is added.
        CheckConditionalItems();

        bool didChange = false;
        if (ToyCustomize != null) {
            var equipped = ToyCustomize.GetEquippedItems();
            foreach (var item in equipped) {
                if (item.type == "other" && !conditionalItems.ContainsKey(item.id) && item.CheckConditionals(defines.ToArray())) {
                    // Different item types have different prefab naming convention
                    string prefabName = item.GetPrefab(toyType);
                    if (prefabName != null) {
                        // Items need to be attached at different points of the character
                        if (item.otherSlot != null) {
                            GameObject spawnedObj = SpawnItem(prefabName, item.otherSlot);
                            // Only successful spawns enter the map, so an unregistered prefab is
                            // tried again on the next EquipConditional call.
                            if (spawnedObj != null) {
                                conditionalItems.Add(item.id, spawnedObj);
                                OnSpawedConditionalItem(spawnedObj);
                                didChange = true;
                            }
                        }
                        else {
                            Debug.LogWarning("Conditional item missing slot. Item id: " + item.id);
                        }
                    }
                    else {
                        Debug.LogWarning("Could not find prefab name for item id: " + item.id);
                    }
                }
            }
        }
        else {
            Debug.LogWarning("Missing customize data", this);
        }
        return didChange;
    }

    /// <summary>
    /// Removes one occurrence of the define and destroys conditional items that no longer pass; it
    /// spawns nothing, so items a removed negated define would now allow stay absent until
    /// EquipConditional or Reload runs.
    /// </summary>
    public void UnequipConditional(string define) {
        defines.Remove(define);
        CheckConditionalItems();
    }

    /// <summary>
    /// Destroys and untracks conditional items whose id is missing from the item table or that fail
    /// the current defines; keys are collected first and removed in a second loop because a
    /// Dictionary can't be modified while it is being enumerated.
    /// </summary>
    public void CheckConditionalItems() {
        // Get previous condition items that should not be equipped at the moment
        List<int> removeItems = new List<int>();
        foreach (var pair in conditionalItems) {
            var item = CustomizeItems.GetItem(pair.Key);
            if (item == null || !item.CheckConditionals(defines.ToArray())) {
                if (pair.Value != null) {
                    Destroy(pair.Value);
                }
                // Also dropped from the general list so DestroyItems no longer counts it.
                equippedItems.Remove(pair.Value);
                removeItems.Add(pair.Key);
            }
        }

        // Remove them after
        foreach (var itemId in removeItems) {
            conditionalItems.Remove(itemId);
        }
    }

    /// <summary>
    /// Only in toy selection: shifts and turns the item by the fixed offsets, then raises it by
    /// half its mesh height times its local scale, e.g. extents.y 0.2 with scale.y 2 lifts it 0.4.
    /// </summary>
    void OnSpawedConditionalItem(GameObject itemObj) {
        // Reposition in ToySelection scene since characters are different shapes
        if (inToySelection) {
            var scale = itemObj.transform.localScale;
            itemObj.transform.localPosition += conditionalItemOffset;
            itemObj.transform.localRotation *= conditionalItemRotation;
            // Find the bounding box to lift object vertically
            var meshFilter = itemObj.GetComponentInChildren<MeshFilter>();
            var bounds = meshFilter.mesh.bounds;
            itemObj.transform.localPosition += new Vector3(0, bounds.extents.y * scale.y, 0);
        }
    }

    /// <summary>
    /// Instantiates a registered prefab under the named bone and records it. "root" means the
    /// character itself, and a bone that can't be found also falls back to the character with a
    /// warning. Returns null when the prefab isn't registered.
    /// </summary>
    GameObject SpawnItem(string prefabName, string slotName) {
        Transform slot = (slotName == "root")? transform : transform.Search(slotName);

        if (slot == null) {
            Debug.LogWarning("Unable to find transform for slot: " + slotName);
            slot = transform;
        }

        var prefab = CustomizeItemRegister.FindPrefab(prefabName);
        GameObject g = null;
        if (prefab != null) {
            g = Instantiate(prefab);
            // Right after Instantiate the transform holds the prefab's own values; assigning
            // parent keeps the world pose, so these are reapplied as local values to place the
            // item relative to the bone as authored.
            var localPos = g.transform.position;
            var localRot = g.transform.rotation;
            var localScale = g.transform.localScale;
            g.transform.parent = slot;
            g.transform.localPosition = localPos;
            g.transform.localRotation = localRot;
            g.transform.localScale = localScale;
            equippedItems.Add(g);
        }
        else {
            Debug.LogWarning("Could not find registered customizable item prefab: " + prefabName);
        }
        return g;
    }
}
