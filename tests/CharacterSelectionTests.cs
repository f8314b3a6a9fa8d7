/*
 * Checks the character selection room, where the bee is spawned at boot and a pup chosen by NFC
 * scan or by a tap on its shelf toy becomes the active character. Scene builds the room through
 * GameBoot.Scene with the GUI controllers the area refers to, a CharacterSelection shelf of two
 * toys, and an extra Pup prefab on layer 11 with a collider so that taps can hit it. Active reads
 * the current character from the PlayerManager on the Managers object.
 */
using Player;
using Toys;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The boot spawns the bee as the player and enters the starting area, here the character selection room;
    // there a character toy scanned on the NFC reader becomes the active character and walks to the selected spot.
    public class CharacterSelectionTests
    {
        static string Scene(string input)
        {
            // The GUITapLayer's mask 2048 is 1 << 11, the Pup prefab's layer, so taps on shelf
            // toys reach the Toy Shelf receiver.
            return GameBoot.Scene("Selection Room", """
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController", "fields": { "ChoicesHud": { "ref": "Choices" } } } ] },
                { "name": "Choices", "components": [ { "type": "ChoicesHudGUIController", "fields": { "choicesWindow": { "ref": "Choices/Window" } } } ] },
                { "name": "Window", "parent": "Choices", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "Map GUI", "components": [ { "type": "MapGUIController", "fields": { "window": { "ref": "Map GUI/Window" }, "mapButton": { "ref": "Map GUI/Button" } } } ] },
                { "name": "Window", "parent": "Map GUI", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "Button", "parent": "Map GUI", "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                { "name": "Area Controls", "components": [ { "type": "AreaControlsGUIController", "fields": {
                  "rightArrow": { "ref": "Area Controls/Next" }, "resetButton": { "ref": "Area Controls/Reset" }, "mapGUI": { "ref": "Map GUI" } } } ] },
                { "name": "Next", "parent": "Area Controls", "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                { "name": "Reset", "parent": "Area Controls", "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                { "name": "Selection Room", "components": [ { "type": "CharacterSelectActionArea", "fields": { "characterSelection": { "ref": "Toy Shelf" },
                  "cameraControlPoint": { "ref": "Selection Room/CameraPoint" }, "CameraTarget": { "ref": "Selection Room/CameraTarget" }, "NextArea": { "ref": "Meadow" } } },
                  { "type": "GUITapLayer", "fields": { "receiver": { "ref": "Toy Shelf" }, "layerMask": 2048, "configuredTapPriority": 0 } } ] },
                { "name": "CameraPoint", "parent": "Selection Room", "position": [0, 8, -10] },
                { "name": "CameraTarget", "parent": "Selection Room", "position": [0, 0, 2] },
                { "name": "Toy Shelf", "components": [ { "type": "CharacterSelection", "fields": { "toyTypes": [ "bee", "pup" ],
                  "toyPrefabs": [ { "prefab": "Bee" }, { "prefab": "Pup" } ], "toyLocations": [ { "ref": "Toy Shelf/Bee Spot" }, { "ref": "Toy Shelf/Pup Spot" } ],
                  "playerPrefab": { "prefab": "Player" }, "selectedSpot": { "ref": "Toy Shelf/Selected" }, "selectedLookTransform": { "ref": "Selection Room/CameraPoint" } } } ] },
                { "name": "Bee Spot", "parent": "Toy Shelf", "position": [-2, 0, 5] },
                { "name": "Pup Spot", "parent": "Toy Shelf", "position": [2, 0, 5] },
                { "name": "Selected", "parent": "Toy Shelf", "position": [0, 0, 1] },
                { "name": "Meadow", "components": [ { "type": "StoryActionArea", "fields": { "areaID": { "key": "meadow", "storyBook": "storybook", "id": "meadow" },
                  "storyStages": [ {} ], "cameraPoint": { "ref": "Selection Room/CameraPoint" }, "cameraTarget": { "ref": "Selection Room/CameraTarget" } } } ] },
                { "name": "StoryActions", "parent": "Meadow" },
                { "name": "Stage0", "parent": "Meadow/StoryActions" }
                """, input, """, { "objects": [ { "name": "Pup", "layer": 11, "components": [ { "type": "BoxCollider" }, { "type": "Animator" } ] } ] }""");
        }

        /// <summary>
        /// Looks the manager up on each call, so after a switch it returns the new character.
        /// </summary>
        static PlayerManager.SpawnedCharacterInfo Active()
        {
            return Build.FindInScenes("Managers").GetComponent<PlayerManager>().GetCurrentActiveCharacter();
        }

        [Fact]
        public void AScannedCharacterToyBecomesTheActiveCharacterAndWalksToTheSelectedSpot()
        {
            // At 0.9 s, before the scan at 1.0 s, the booted bee is still active and the selection
            // room is the current area.
            PlayerRun run = Game.Load(Scene("""{ "time": 1.0, "nfc": "pup" }"""), 0.9f);
            Assert.Equal(ToyType.bee, Active().characterType);
            Assert.Same(Build.FindInScenes("Selection Room").GetComponent<CharacterSelectActionArea>(), Map.CurrentArea);

            // Shortly after the scan, the pup is active and a second spawned player exists
            // alongside the bee. The area stays busy while the pup walks.
            run.Step(0.3f);
            GameObject pup = Active().characterObject;
            Assert.Equal(ToyType.pup, Active().characterType);
            Assert.Equal("Pup", pup.GetComponent<RenvoVex.PlayerAvatar>().current.name);
            Assert.Equal(2, Build.FindInScenes("Managers").GetComponent<PlayerManager>().spawnedPlayers.Count);
            Assert.True(Map.CurrentArea.IsBusy);

            // Two seconds later the pup is within 0.11 of the Selected spot (0, 0, 1) and idle,
            // and the area is no longer busy.
            run.Step(2f);
            Assert.InRange(Vector3.Distance(pup.transform.position, new Vector3(0, 0, 1)), 0f, 0.11f);
            Assert.True(pup.GetComponent<FarmPlayer>().InState<FarmPlayerIdle>());
            Assert.False(Map.CurrentArea.IsBusy);
        }

        [Fact]
        public void ATapOnACharacterToyOnTheShelfSelectsIt()
        {
            // The pup toy at (2, 0, 5) on the shelf's layer is seen at screen (577, 411).
            Game.Load(Scene("""{ "time": 1.0, "mouse": "down", "x": 577, "y": 411 }, { "time": 1.1, "mouse": "up", "x": 577, "y": 411 }"""), 1.5f);
            Assert.Equal(ToyType.pup, Active().characterType);
        }

        [Fact]
        public void ScansOfToysThatAreNoCharacterOrNotInTheRoomChangeNothing()
        {
            // umbrella is not among the shelf's toyTypes, and kodu is rejected as a nonexistent
            // toy. Neither scan spawns a player or replaces the bee.
            Game.Load(Scene("""{ "time": 1.0, "nfc": "umbrella" }, { "time": 1.2, "nfc": "kodu" }"""), 2f);
            Assert.Equal(ToyType.bee, Active().characterType);
            Assert.Single(Build.FindInScenes("Managers").GetComponent<PlayerManager>().spawnedPlayers);
            Assert.Contains(Runtime.Log, l => l.EndsWith("Unable to start playing with non-existant toy: kodu"));
        }
    }
}
