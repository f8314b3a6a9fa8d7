/*
 * Checks the equip and unequip story actions on the player's character, whose items are
 * instantiated from registered prefabs and parented under named bones of the bee. Scene wraps
 * ActorGame.Build with a registry of item prefabs, those prefabs and a bee whose bones include
 * head, hat, mittens and hold slots. Find resolves paths below the spawned bee's Bip01, where the
 * tests look for the item clones.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CharacterEquipTests
    {
        // The bee avatar with its accessory bones; the item prefabs registered by name (CustomItem-<prefab name in
        // the customizeItems catalogue>); the story stages of the first area run the equip actions.
        static string Scene(string stages, string actions) => ActorGame.Build(stages, """
                { "name": "Registry", "components": [ { "type": "CustomizeItemRegister", "fields": { "registerPrefabs": [
                    { "prefab": "CustomItem-tophat_bee" }, { "prefab": "CustomItem-crown" }, { "prefab": "CustomItem-mittens" },
                    { "prefab": "CustomItem-umbrella" }, { "prefab": "CustomItem-flag" } ] } } ] },
                """ + actions,
            prefabs: """
                { "objects": [ { "name": "Sparkles" } ] },
                { "objects": [ { "name": "CustomItem-tophat_bee", "position": [0, 0.2, 0] } ] },
                { "objects": [ { "name": "CustomItem-crown" } ] },
                { "objects": [ { "name": "CustomItem-mittens" } ] },
                { "objects": [ { "name": "CustomItem-umbrella" } ] },
                { "objects": [ { "name": "CustomItem-flag" } ] }
                """,
            bee: """
                { "name": "Bee", "components": [ { "type": "CharacterEquip", "fields": { "toyType": "bee", "equipmentReloadParticlesPrefab": { "prefab": "Sparkles" } } } ] },
                { "name": "Bip01", "parent": "Bee" },
                { "name": "Bip01 Head", "parent": "Bee/Bip01", "position": [0, 1, 0] },
                { "name": "Bip01 Hat", "parent": "Bee/Bip01/Bip01 Head" },
                { "name": "Bip01 L Mittens", "parent": "Bee/Bip01" },
                { "name": "Bip01 R Mittens", "parent": "Bee/Bip01" },
                { "name": "Bip01 L Hold", "parent": "Bee/Bip01" },
                { "name": "Bip01 R Hold", "parent": "Bee/Bip01" }
                """);

        /// <summary>
        /// Prefix under the spawned player clone and its bee clone. Equipped items appear below it.
        /// </summary>
        const string Bones = "Player(Clone)/Bee(Clone)/Bip01/";

        static GameObject Find(string path) => Build.FindInScenes(Bones + path);

        [Fact]
        public void AStoryActionEquipsCatalogueItemsOnTheBonesOfThePlayersCharacter()
        {
            Game.Load(Scene(
                """{ "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Equip" } ] }""",
                """
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "Equip", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EquipStoryAction", "fields": { "playerEquipment": true, "equipItemIDs": [ 1, 3 ] } } ] }
                """), 0.5f);

            // Equipping IDs 1 and 3 produces a top hat under the hat bone and a mitten under each
            // mitten bone.
            GameObject hat = Find("Bip01 Head/Bip01 Hat/CustomItem-tophat_bee(Clone)");
            Assert.NotNull(hat);
            // The head bone sits at y 1 and the hat prefab carries a 0.2 offset, so the clone ends
            // at y 1.2. This shows the prefab's local offset is kept under the bone.
            Assert.Equal(new Vector3(0, 1.2f, 0), hat.transform.position);
            Assert.NotNull(Find("Bip01 L Mittens/CustomItem-mittens(Clone)"));
            Assert.NotNull(Find("Bip01 R Mittens/CustomItem-mittens(Clone)"));
            // The reload particles prefab is spawned at the scene root when equipment changes.
            Assert.NotNull(Build.FindInScenes("Sparkles(Clone)"));
        }

        [Fact]
        public void ASecondHatReplacesTheFirstConditionalItemsWaitForTheirDefineAndASlotCanBeEmptied()
        {
            // The three stages run in order within 1 s: a first set of four items, then ID 2
            // alone, then emptying the hands slot.
            Game.Load(Scene(
                """
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Equip" } ] },
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Equip" } ] },
                { "stageActions": [ { "ref": "Intro/StoryActions/Stage2/Unequip" } ] }
                """,
                """
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "Equip", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EquipStoryAction", "fields": { "playerEquipment": true, "equipItemIDs": [ 1, 3, 5, 6 ] } } ] },
                { "name": "Stage1", "parent": "Intro/StoryActions" },
                { "name": "Equip", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "EquipStoryAction", "fields": { "playerEquipment": true, "equipItemIDs": [ 2 ] } } ] },
                { "name": "Stage2", "parent": "Intro/StoryActions" },
                { "name": "Unequip", "parent": "Intro/StoryActions/Stage2", "components": [ { "type": "UnequipStoryAction", "fields": { "playerEquipment": true, "unequipAll": false, "unequipSlots": [ "hands" ] } } ] }
                """), 1f);

            Assert.NotNull(Find("Bip01 Head/Bip01 Hat/CustomItem-crown(Clone)"));
            // The crown replaces the top hat, so the hat bone holds only the latest hat.
            Assert.Null(Find("Bip01 Head/Bip01 Hat/CustomItem-tophat_bee(Clone)"));
            // Of the items requested in stage 0, the flag stays on the left hold bone, while no
            // umbrella appears on the right one.
            Assert.NotNull(Find("Bip01 L Hold/CustomItem-flag(Clone)"));
            Assert.Null(Find("Bip01 R Hold/CustomItem-umbrella(Clone)"));
            // Emptying the hands slot removed the mittens, yet the flag on the hold bone remains.
            Assert.Null(Find("Bip01 L Mittens/CustomItem-mittens(Clone)"));
        }
    }
}
