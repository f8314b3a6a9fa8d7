/*
 * Exercises toy scanning. NFC input entries in the scene drive an action-button story condition
 * and, in the word game, letter and joker discs that spawn or catch nemies. The last test builds
 * an offline toy database chunk on disk and looks codes up in it directly. Scenes are JSON strings
 * handed either to Game.Load, which returns a run the test steps, or to Game.Play, whose printed
 * output the tests search.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Player;
using Toys;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class NfcToyTests
    {
        // The game scene of example/game.json with the action-button NFC receiver among the managers, and a story
        // area whose first stage waits for the blue action button before it opens a door.
        static string Scene(string input)
        {
            // The door starts inactive, and OpenDoor enables it once BlueButton is met. That same
            // condition is the stage's only condition, so the area counts as done once blue is
            // pressed. input is spliced into the scene's input array as JSON entries.
            return $$"""
            {
              "frameRate": 20,
              "assets": [
                { "type": "ActionAreaDatabase", "name": "areas", "fields": {
                    "actionAreas": [ { "areaID": "intro", "storyBook": "storybook" } ],
                    "productGroups": [ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] } ] } }
              ],
              "prefabs": [
                { "objects": [ { "name": "Bee" } ] },
                { "objects": [ { "name": "Player", "tag": "Player", "components": [
                    { "type": "NavMeshAgent" }, { "type": "PlayerStateMachine" }, { "type": "TapLayer" }, { "type": "Animator" },
                    { "type": "PlayerAnimationControl" }, { "type": "PlayerAvatar" }, { "type": "FarmPlayer" } ] } ] }
              ],
              "scenes": [ { "name": "Game", "objects": [
                { "name": "Main Camera", "tag": "MainCamera", "position": [0, 5, -10], "components": [ { "type": "Camera" }, { "type": "FarmCamera" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "Managers", "components": [
                    { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Main Camera" },
                      "actionAreaDB": { "asset": "areas" }, "actionButtonNFC": { "ref": "Managers" } } },
                    { "type": "ActionButtonNFC" },
                    { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "Intro" }, "FarmCamera": { "ref": "Main Camera" } } },
                    { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } } ] },
                { "name": "Spawn", "position": [0, 0, 2] },
                { "name": "Door", "active": false },
                { "name": "Intro", "components": [
                    { "type": "StoryActionArea", "fields": { "areaID": { "key": "intro", "storyBook": "storybook", "id": "intro" },
                      "cameraPoint": { "ref": "Intro/CameraPoint" }, "cameraTarget": { "ref": "Intro/CameraTarget" },
                      "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/OpenDoor" } ],
                                         "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/BlueButton" } ] } ] } } ] },
                { "name": "CameraPoint", "parent": "Intro", "position": [0, 4, -8] },
                { "name": "CameraTarget", "parent": "Intro", "position": [0, 1, 0] },
                { "name": "StoryActions", "parent": "Intro" },
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                { "name": "BlueButton", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ActionButtonStoryCondition", "fields": { "actionButton": "Blue" } } ] },
                { "name": "OpenDoor", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                    "gameObj": { "ref": "Door" }, "enableOrDisable": true, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/BlueButton" } ] } } ] }
              ] } ],
              "input": [ {{input}} ]
            }
            """;
        }

        [Fact]
        public void ScanningTheBlueActionToyMeetsTheStoryConditionWaitingForTheBlueButton()
        {
            // badamunaToy is read as the dance button, whose index (29 - 27) is the blue button; jump (27) is green.
            PlayerRun run = Game.Load(Scene("""
                { "time": 0.5, "nfc": "jump" },
                { "time": 1.5, "nfc": "badamunaToy" }
                """), 1f);
            // After the first second only the jump scan has arrived, which reads as the green
            // button, so the condition is still waiting.
            Assert.False(Build.FindInScenes("Door").activeSelf);

            // One more second takes the run past the badamunaToy scan at 1.5 s.
            run.Step(1f);
            Assert.True(Build.FindInScenes("Door").activeSelf);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
        }

        // The word game with nemie B waiting for its spawner (the glowing spot a child would tap) to be activated.
        static string SpawnerWordGame(string input, string print)
        {
            // SpawnerB's activate condition needs its own int variable to equal 1 and points at
            // SpawnerBUsed. SpawnB waits for that condition, and letterSpawnObjects ties the
            // letter b to SpawnerB. Each fields entry addresses an existing component as
            // path|type.
            return WordGame.Scene($$"""
                { "seconds": 7,
                  "objects": [
                    { "name": "SpawnerB", "parent": "Intro/Actors", "position": [2, 0, 0], "components": [ { "type": "IntStoryVariable" },
                        { "type": "InteractableActivateCondition", "fields": {
                          "requirements": [ { "variable": { "ref": "Intro/Actors/SpawnerB" }, "compareValue": 1 } ], "assignments": [], "triggers": [],
                          "condition": { "ref": "Intro/StoryActions/Stage0/SpawnerBUsed" } } } ] },
                    { "name": "SpawnerBUsed", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] } ],
                  "fields": {
                    "Intro/StoryActions/Stage0/SpawnB|SpawnNemieStoryAction": { "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/SpawnerBUsed" } ] },
                    "Intro|StoryActionArea": {
                      "letterSpawnObjects": [ { "character": "b", "spawner": { "ref": "Intro/Actors/SpawnerB" } } ],
                      "storyStages": [ {
                        "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SpawnA" }, { "ref": "Intro/StoryActions/Stage0/SpawnB" }, { "ref": "Intro/StoryActions/Stage0/Word" } ],
                        "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/SpawnerBUsed" } ] } ] } },
                  "input": [ {{input}} ],
                  "print": [ {{print}} ] }
                """);
        }

        [Fact]
        public void ALetterDiscSpawnsTheMissingNemieOfAPromptedLetterAndTheJokerDiscCatchesTheNextLetterIntoItsSlot()
        {
            // LETTER_B is scanned while the word "AB" waits for it and its nemie is missing; the joker then catches the
            // first letter's nemie.
            string output = Game.Play(SpawnerWordGame("""{ "time": 1.0, "nfc": "LETTER_B" }, { "time": 3.0, "nfc": "joker" }""",
                "\"Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState\""));

            // Nemie B appears one unit above SpawnerB at (2, 0, 0), so scanning LETTER_B worked
            // the spawner.
            Assert.Contains("Base_Nemie(Clone)/Nemie_B(Clone) active=True position=(2.0, 1.0, 0.0)", output);
            // Nemie A flew into slot A and is gone.
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState = [True, False]", output);
            Assert.DoesNotContain("Nemie_A(Clone)", output);
        }

        [Fact]
        public void WithALetterDoneTheJokerDiscTapsTheSpawnerOfTheFirstLetterWhoseNemieIsMissing()
        {
            // Nemie A is dragged into slot A (as in WordPromptTests), then the joker is scanned while B's nemie is missing.
            string output = Game.Play(SpawnerWordGame("""
                { "time": 2.0, "mouse": "down", "x": 402, "y": 384 }, { "time": 2.2, "mouse": "move", "x": 450, "y": 500 },
                { "time": 2.4, "mouse": "move", "x": 507, "y": 679 }, { "time": 2.8, "mouse": "up", "x": 507, "y": 679 },
                { "time": 3.5, "nfc": "joker" }
                """, "\"Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState\", \"Intro/StoryActions/Stage0/SpawnB/SpawnNemieStoryAction.ActionWasExecuted\""));

            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState = [True, False]", output);
            // SpawnB only runs once its condition is met, and here that came from the joker
            // activating SpawnerB.
            Assert.Contains("Intro/StoryActions/Stage0/SpawnB/SpawnNemieStoryAction.ActionWasExecuted = True", output);
        }

        // The Base32 form of a 32-bit toy code: five bits a character, lowest first.
        static string Base32Code(uint code)
        {
            // Each of seven 5-bit groups indexes this 32-character alphabet, so seven characters
            // cover 35 bits, and the last group only holds bits 30 and 31.
            const string alphabet = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";
            // For (3 << 20) | 77 the groups, lowest first, are 77 & 31 = 13, (77 >> 5) & 31 = 2,
            // 0, 0, then 3 from bits 20-24, then 0 and 0.
            return new string(Enumerable.Range(0, 7).Select(i => alphabet[(int)((code >> (5 * i)) & 31)]).ToArray());
        }

        [Fact]
        public void AToyCodeIsLookedUpInTheOfflineDatabaseChunkNamedByItsBits()
        {
            // Chunk 3 (code bits 20-27): a 4-byte header, then deflated: scene count, and per scene its toy type,
            // code count and codes. The top two bits of a code are protection bits, ignored on both sides.
            uint letterA = (3u << 20) | 0x1234, bee = (3u << 20) | 77;
            // Both codes have 3 in bits 20-27, so both belong in chunk toys_3.
            var chunk = new MemoryStream();
            // The four header bytes are written before compression starts, so they stay outside
            // the deflated data.
            chunk.Write(new byte[4]);
            // leaveOpen keeps the MemoryStream usable. Disposing the deflater at the end of the
            // block flushes its last data, so the bytes are read only after that.
            using (var deflate = new DeflateStream(chunk, CompressionLevel.Optimal, true))
            using (var writer = new BinaryWriter(deflate))
            {
                // Write(int) puts the scene count as four little-endian bytes. After it, each
                // scene has one type byte, one count byte and four-byte codes.
                writer.Write(2);
                writer.Write((byte)ToyType.LETTER_A);
                writer.Write((byte)1);
                // The stored code has bit 31 set while the lookup below sets bit 30, so a match
                // shows both protection bits are masked off.
                writer.Write(letterA | 0x80000000u);
                writer.Write((byte)ToyType.bee);
                writer.Write((byte)1);
                writer.Write(bee);
            }
            string folder = Game.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "res", "OfflineToyDatabase"));
            // The file goes to OfflineToyDatabase/toys_3.bytes under the run's resources folder,
            // which the scene sets to res.
            File.WriteAllBytes(Path.Combine(folder, "res", "OfflineToyDatabase", "toys_3.bytes"), chunk.ToArray());
            Game.Load("""{ "folders": { "resources": "res" }, "scenes": [ { "name": "Main", "objects": [] } ] }""", 0.1f, folder);

            Assert.Equal(ToyType.LETTER_A, OfflineToyDatabase.GetToy(Base32Code(letterA | 0x40000000u)));
            Assert.Equal(ToyType.bee, OfflineToyDatabase.GetToy(Base32Code(bee)));
            // A code in chunk 3 that no scene lists comes back as unknown.
            Assert.Equal(ToyType.unknown, OfflineToyDatabase.GetToy(Base32Code((3u << 20) | 999)));
            // Chunk 9 has no file, so the lookup yields unknown and logs the missing chunk index.
            Assert.Equal(ToyType.unknown, OfflineToyDatabase.GetToy(Base32Code((9u << 20) | 5)));
            Assert.Contains(Runtime.Log, l => l.Contains("Unable to find offline binary toy database chunk index 9"));
        }
    }
}
