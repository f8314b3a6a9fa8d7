/*
 * Loads the accessory catalogue once from a JSON text resource into a static id-keyed table and
 * answers queries on it. Each entry becomes an Item holding its type, category, optional slot,
 * conditionals, allowed toys and prefab names per toy. Items decide whether a toy may use them,
 * whether a set of define strings satisfies their conditionals, and which prefab name to spawn;
 * the equip code pairs that name with a registered prefab and a bone picked by type. Per-type
 * limits come from two arrays read by index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

public static class CustomizeItems {

    /// <summary>
    /// Index i of itemTypes pairs with index i of itemTypeMaxCount; gloria allows two, every other
    /// type one.
    /// </summary>
    public static string[] itemTypes = new string[] {
        "hat", "face", "gloria", "back", "neck", "hands", "offhand", "other"
    };

    public static int[] itemTypeMaxCount = new int[] {
        1, 1, 2, 1, 1, 1, 1, 1
    };

    public static void Load() {
        // Returns early once the table exists, even if the resource was missing and the table
        // stayed empty, so callers may invoke Load repeatedly.
        if (items != null) {
            return;
        }

        items = new Dictionary<int, Item>();

        var jsonData = Resources.Load("customizeItems") as TextAsset;

        if (jsonData != null) {
            var hash = (MiniJsonExtensions.hashtableFromJson(jsonData.text));
            var itemList = hash["items"] as ArrayList;
            foreach (IDictionary keys in itemList) {
                // The JSON parser yields numbers as double, hence the cast through double; a
                // duplicate id makes Add throw.
                int itemId = (int)((double)keys["id"]);
                items.Add(itemId, new Item(keys));
            }
        }
    }

    public static Item GetItem(int itemID) {
        if (items == null) {
            return null;
        }
        Item result;
        if (items.TryGetValue(itemID, out result)) {
            return result;
        }
        return null;
    }

    /// <summary>
    /// A type not in itemTypes returns 0.
    /// </summary>
    public static int GetTypeMaxCount(string type) {
        int index = itemTypes.IndexOf(type);
        if (index >= 0 && index < itemTypeMaxCount.Length) {
            return itemTypeMaxCount[index];
        }
        return 0;
    }

    /// <summary>
    /// Requires Load to have run, since it reads the table without a null check; result order
    /// follows dictionary enumeration.
    /// </summary>
    public static Item[] RetrieveItems(int category, string toyType) {
        List<Item> result = new List<Item>();
        foreach (var pair in items) {
            if (pair.Value.category == category && pair.Value.CanToyUseItem(toyType)) {
                result.Add(pair.Value);
            }
        }
        return result.ToArray();
    }

    static Dictionary<int, Item> items = null;

    public class Item {
        internal Item(IDictionary keys) {
            id = (int)((double)keys["id"]);
            name = keys["name"] as string;
            type = keys["type"] as string;
            category = (int)((double)keys["category"]);
            // otherSlot and conditionals are optional; conditionals is a ';' list with empty
            // entries removed, so each remaining entry has at least one character.
            if (keys.Contains("otherSlot")) {
                otherSlot = keys["otherSlot"] as string;
            }
            else {
                otherSlot = null;
            }
            if (keys.Contains("conditionals")) {
                string conditionalName = keys["conditionals"] as string;
                conditionals = conditionalName.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else {
                conditionals = null;
            }
            string allowedToyNames = keys["allowedToys"] as string;
            // "all" becomes null, which CanToyUseItem reads as every toy; the key itself must be
            // present.
            if (allowedToyNames == "all") {
                allowedToys = null;
            }
            else {
                string[] toys = allowedToyNames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> allowedToyList = new List<string>();

                foreach(string toy in toys) {
                    if (!string.IsNullOrEmpty(toy))
                    {
                        allowedToyList.Add(toy);
                    }
                }
                allowedToys = allowedToyList.ToArray();
            }

            if (keys.Contains("default")) {
                defaultPrefab = keys["default"] as string;
            }
            else {
                defaultPrefab = null;
            }
            // Per-toy prefab overrides are keys named after the lowercased ToyType names, each
            // mapping that toy to its own prefab.
            var allToyTypes = Enum.GetNames(typeof(Toys.ToyType));
            for (int i = 0; i < allToyTypes.Length; i++) {
                string toyType = allToyTypes[i].ToLower();
                if (keys.Contains(toyType)) {
                    if (characterPrefabs == null) {
                        characterPrefabs = new Dictionary<string, string>();
                    }

                    characterPrefabs.Add(toyType, keys[toyType] as string);
                }
            }

            // Now look for the non-Toy types like Gloria, Rocky
            for (int i = 0; i < ToyHelper.ExtraToyTypes.Length; i++) {
                string toyType = ToyHelper.ExtraToyTypes[i].ToLower();

                // The ContainsKey check skips extra names already added from the enum, since a
                // second Add with the same key would throw.
                if(keys.Contains(toyType) && (characterPrefabs == null || !characterPrefabs.ContainsKey(toyType))) {
                    if(characterPrefabs == null)
                        characterPrefabs = new Dictionary<string, string>();
                    characterPrefabs.Add(toyType, keys[toyType] as string);
                }
            }
        }

        public int id { get; private set; }
        public string name { get; private set; }
        string defaultPrefab;
        Dictionary<string,string> characterPrefabs;
        public string[] allowedToys { get; private set; }
        public string type { get; private set; }
        public int category { get; private set; }
        public string otherSlot { get; private set; }
        public string[] conditionals { get; private set; }


        public bool CanToyUseItem(string toyType) {
            if (allowedToys == null) {
                return true;
            }
            return allowedToys.Contains(toyType);
        }

        /// <summary>
        /// Passes when the item has no conditionals; fails when it has some and no defines are
        /// given; a lone "all" passes anything. Otherwise each plain entry must be among the
        /// defines and each "!" entry must not be: with conditionals "water;!night", defines
        /// {water} pass and {water, night} fail.
        /// </summary>
        public bool CheckConditionals(string[] defines) {
            if (conditionals == null || conditionals.Length == 0) {
                // No conditional required
                return true;
            }

            if (defines == null || defines.Length == 0) {
                // Conditional required, but nothing is given
                return false;
            }

            // "all" in given defines qualifies to equip conditional accessories
            if (defines.Length == 1 && defines[0] == "all") {
                return true;
            }

            // Loop through given defines
            foreach (string s in conditionals) {
                if (s[0] == '!') { // Do not equip if these defines are given
                    if (defines.Contains(s.Substring(1))) {
                        return false;
                    }
                }
                else { // Only equip if these defines are given
                    if (!defines.Contains(s)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The "CustomItem-" prefix is what registered prefab names and FindEquippedItems expect;
        /// toy types are matched lowercase, as stored by the constructor.
        /// </summary>
        public string GetPrefab(string toyType) {
            if (characterPrefabs != null && characterPrefabs.ContainsKey(toyType)) {
                return "CustomItem-" + characterPrefabs[toyType];
            }
            // Use default prefab if don't have type exception
            return "CustomItem-" + defaultPrefab;
        }

        /// <summary>
        /// Icons always use the default prefab name, not a per-toy override.
        /// </summary>
        public string GetIconName() {
            return defaultPrefab + ".png";
        }
    }
}
