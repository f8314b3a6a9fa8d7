/*
 * Tests what a tap does in the game scene. A tap on the ground sends the spawned bee player
 * walking to the tapped point. A tap on the owl interacts with it and leaves the player where it
 * is. A tap caught by a GUI button reaches neither the ground nor the owl. GameBoot builds the
 * shared scene JSON around the extra objects and input, and finds a spawned player by toy type.
 * PlayerWalkTests adds the Meadow starting area, the owl and optional GUI, and GroundPointAt finds
 * where a screen point meets the ground plane.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The game scene's boot (as stubs/Player/example/game.json): managers, the bee spawned by ToySpawnManager and
    // PlayerManager, the camera rig placed at the starting area's camera point, a ground to walk on.
    static class GameBoot
    {
        /// <summary>
        /// startingArea must name an object inside objects, because PlayerManager's StartingArea
        /// refers to it. The objects text follows Spawn and must not start with a comma. The
        /// prefabs text follows the Player prefab and must start with one.
        /// </summary>
        public static string Scene(string startingArea, string objects, string input, string prefabs = "")
        {
            // Layers 8 to 10 are named so the player's movement and interaction masks and a GUI
            // raycast can refer to them by name. The rig's pitch of 33.690068 degrees is
            // atan(8/12), which points from (0, 8, -10) at (0, 0, 2), the Meadow camera target.
            return $$"""
            {
              "frameRate": 30, "seed": 1,
              "layers": { "8": "Ground", "9": "Interaction", "10": "GUI" },
              "prefabs": [
                { "objects": [ { "name": "Bee" } ] },
                { "objects": [ { "name": "Player", "tag": "Player", "components": [
                  { "type": "NavMeshAgent" }, { "type": "PlayerStateMachine" }, { "type": "TapLayer" }, { "type": "Animator" },
                  { "type": "PlayerAnimationControl", "fields": { "animator": { "ref": "Player" } } }, { "type": "PlayerAvatar" },
                  { "type": "FarmPlayer", "fields": { "settings": { "MovementMask": ["Ground"], "InteractionMask": ["Interaction"],
                    "walkSpeed": 4, "pathFindingStopDistance": 0.1, "interactionRange": 50 } } } ] } ] }
                {{prefabs}}
              ],
              "scenes": [ { "name": "Game", "objects": [
                { "name": "Camera Rig", "position": [0, 8, -10], "rotation": [33.690068, 0, 0], "components": [ { "type": "FarmCamera" } ] },
                { "name": "Main Camera", "parent": "Camera Rig", "tag": "MainCamera", "components": [ { "type": "Camera", "fields": { "fieldOfView": 70 } } ] },
                { "name": "Managers", "components": [
                  { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Camera Rig" } } },
                  { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "{{startingArea}}" }, "FarmCamera": { "ref": "Camera Rig" } } },
                  { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } } ] },
                { "name": "Ground", "layer": "Ground", "position": [0, -0.5, 0], "components": [ { "type": "BoxCollider", "fields": { "size": [40, 1, 40] } } ] },
                { "name": "Spawn" },
                {{objects}}
              ] } ],
              "input": [ {{input}} ]
            }
            """;
        }

        public static GameObject Player(Toys.ToyType type)
        {
            // First throws if no spawned player has the given character type.
            return Build.FindInScenes("Managers").GetComponent<PlayerManager>().spawnedPlayers.First(p => p.characterType == type).characterObject;
        }
    }

    // A tap on the ground (claimed by the player's TapLayer) gives the free player state a NavMeshAgent
    // destination, and the player walks there; a tap on an interactable interacts instead.
    public class PlayerWalkTests
    {
        /// <summary>
        /// The gui text is appended after the Owl, so it must start with a comma.
        /// </summary>
        static string Scene(string input, string gui = "")
        {
            return GameBoot.Scene("Meadow", """
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "Meadow", "components": [ { "type": "StoryActionArea", "fields": { "areaID": { "key": "meadow", "storyBook": "storybook", "id": "meadow" },
                  "storyStages": [ {} ], "cameraPoint": { "ref": "Meadow/CameraPoint" }, "cameraTarget": { "ref": "Meadow/CameraTarget" } } } ] },
                { "name": "CameraPoint", "parent": "Meadow", "position": [0, 8, -10] },
                { "name": "CameraTarget", "parent": "Meadow", "position": [0, 0, 2] },
                { "name": "StoryActions", "parent": "Meadow" },
                { "name": "Stage0", "parent": "Meadow/StoryActions" },
                { "name": "owlTapped", "components": [ { "type": "IntStoryVariable" } ] },
                { "name": "Owl", "layer": "Interaction", "position": [-3, 0.5, 4], "components": [ { "type": "BoxCollider" },
                  { "type": "StoryAgent", "fields": { "interactSetVariables": [ { "variable": { "ref": "owlTapped" }, "setValue": 1 } ] } } ] }
                """ + gui, input);
        }

        /// <summary>
        /// Meets the camera ray through a screen point with the plane y = 0. The distance -origin.y
        /// / direction.y brings the height to zero: from height 8 on a ray that drops 0.5 per unit,
        /// that is 16 units. This only gives a point in front of the camera when direction.y is
        /// negative, below the horizon.
        /// </summary>
        static Vector3 GroundPointAt(float x, float y)
        {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(x, y, 0));
            return ray.GetPoint(-ray.origin.y / ray.direction.y);
        }

        [Fact]
        public void ATapOnTheGroundWalksThePlayerThere()
        {
            // Loading to 1.2 s stops just after the tap ends at 1.1 s, so the walk has started but
            // not finished.
            PlayerRun run = Game.Load(Scene("""
                { "time": 1.0, "mouse": "down", "x": 700, "y": 300 }, { "time": 1.1, "mouse": "up", "x": 700, "y": 300 }
                """), 1.2f);
            Transform player = GameBoot.Player(Toys.ToyType.bee).transform;
            Vector3 target = GroundPointAt(700, 300);
            Assert.True(player.GetComponent<FarmPlayer>().InState<RenvoVex.PlayerStateFree>());
            Assert.True(player.GetComponent<UnityEngine.AI.NavMeshAgent>().hasPath);
            // The player started at the origin. It must be at least 0.3 from the target and at
            // least 0.1 nearer to it than the origin is, so it has moved but not arrived.
            Assert.InRange(Vector3.Distance(player.position, target), 0.3f, target.magnitude - 0.1f);
            Assert.True(player.GetComponent<Animator>().GetBool("IsMoving"));

            // The extra 1.5 s lets the walk end. The bound of 0.11 allows for the 0.1
            // pathFindingStopDistance.
            run.Step(1.5f);
            Assert.InRange(Vector3.Distance(player.position, target), 0f, 0.11f);
        }

        [Fact]
        public void ATapOnAnInteractableInteractsWithItAndThePlayerStays()
        {
            // The screen point (408, 404) falls on the Owl's collider, which is on the Interaction
            // layer.
            Game.Load(Scene("""
                { "time": 1.0, "mouse": "down", "x": 408, "y": 404 }, { "time": 1.1, "mouse": "up", "x": 408, "y": 404 }
                """), 2f);
            Assert.Contains(Runtime.Log, l => l.EndsWith("Interacting with: Owl"));
            Assert.Equal(1, Build.FindInScenes("owlTapped").GetComponent<IntStoryVariable>().value);
            // The Spawn object sits at the origin, and the player is still there.
            Assert.Equal(Vector3.zero, GameBoot.Player(Toys.ToyType.bee).transform.position);
        }

        [Fact]
        public void ATouchTakenByAGUIButtonDoesNotWalkThePlayer()
        {
            // the GUI camera's tap control (priority: its depth, 0) comes before the player's TapLayer (-1000)
            Game.Load(Scene("""
                { "time": 1.0, "mouse": "down", "x": 512, "y": 384 }, { "time": 1.1, "mouse": "up", "x": 512, "y": 384 }
                """, """
                , { "name": "GUI Camera", "position": [0, -100, -10], "components": [ { "type": "Camera" }, { "type": "CameraTapControl", "fields": { "raycastLayerName": "GUI" } } ] },
                { "name": "Map Button", "layer": "GUI", "position": [0, -100, 0], "components": [ { "type": "BoxCollider" },
                  { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "SetValue", "eventReceivers": [ { "ref": "Choices" } ], "buttonData": "2" } } ] },
                { "name": "Choices", "components": [ { "type": "SetVariableBehaviour", "fields": { "variableName": "owlTapped" } } ] }
                """), 2f);
            // The value 2 comes from the button's buttonData through SetVariableBehaviour, where
            // the owl would have set 1. With the player still at the origin, this shows only the
            // GUI handled the tap.
            Assert.Equal(2, Build.FindInScenes("owlTapped").GetComponent<IntStoryVariable>().value);
            Assert.Equal(Vector3.zero, GameBoot.Player(Toys.ToyType.bee).transform.position);
        }
    }
}
