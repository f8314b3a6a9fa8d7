using System.Linq;

namespace Tests
{
    // The game scene as game.json boots it (managers spawn the bee player, who enters the story area "Intro"),
    // with a camera rig at the area's camera point looking along +z at height 1 (the camera looks 1 above its target),
    // and a field of view of 60, so that the screen centre (512, 384) is the ray from (0, 1, -10) along +z and a point
    // (x, y, 0) is at (512 + 66.5 x, 384 + 66.5 (y - 1)) on the 1024 x 768 screen; and the parts a test adds:
    // prefabs (before the player's), the bee avatar's objects, the story stages, scene objects, other build keys (each
    // ending in a comma) and other fields of the area.
    static class ActorGame
    {
        /// <summary>
        /// Each argument is spliced into the JSON as it stands, so it must be valid there. An empty
        /// argument adds nothing.
        /// </summary>
        public static string Build(string stages = "{}", string objects = "", string prefabs = "",
            string bee = """{ "name": "Bee" }""", string more = "", string area = "")
        {
            // The test's prefabs come first, then the bee avatar, then the Player. The Player's
            // animator field refers to its own object. `more` has no comma of its own before
            // "prefabs", so every key it adds must end with one. `area` comes after the area's
            // cameraTarget field.
            return $$"""
            {
              "frameRate": 10, "seconds": 3,
              {{more}}
              "prefabs": [
                {{List(prefabs, $$"""{ "objects": [ {{bee}} ] }""", """
                { "objects": [
                  { "name": "Player", "tag": "Player", "components": [
                      { "type": "NavMeshAgent", "fields": { "speed": 2 } }, { "type": "PlayerStateMachine" }, { "type": "TapLayer" },
                      { "type": "Animator" }, { "type": "PlayerAnimationControl", "fields": { "animator": { "ref": "Player" } } }, { "type": "PlayerAvatar" }, { "type": "CustomizeDataHolder" },
                      { "type": "FarmPlayer", "fields": { "settings": { "InteractionMask": -1, "interactionRange": 30 } } } ] } ] }
                """)}}
              ],
              "scenes": [ { "name": "Game", "objects": [
                {{List("""
                { "name": "Camera Rig", "position": [0, 1, -10], "components": [ { "type": "FarmCamera", "fields": { "overrideFov": true, "overrideFovValue": 60 } } ] },
                { "name": "Main Camera", "parent": "Camera Rig", "tag": "MainCamera", "components": [ { "type": "Camera" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "Managers", "components": [
                    { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Camera Rig" }, "actionButtonNFC": { "ref": "Managers" } } },
                    { "type": "ActionButtonNFC" },
                    { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "Intro" }, "FarmCamera": { "ref": "Camera Rig" } } },
                    { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } } ] },
                { "name": "Spawn" },
                """, $$"""
                { "name": "Intro", "components": [ { "type": "StoryActionArea", "fields": { "storyStages": [ {{stages}} ],
                    "cameraPoint": { "ref": "Intro/CameraPoint" }, "cameraTarget": { "ref": "Intro/CameraTarget" }, {{area}} } } ] },
                { "name": "CameraPoint", "parent": "Intro", "position": [0, 1, -10] },
                { "name": "CameraTarget", "parent": "Intro" },
                { "name": "StoryActions", "parent": "Intro" }
                """, objects)}}
              ] } ]
            }
            """;
        }

        /// <summary>
        /// Lets callers pass parts that end in a comma or are blank. For example, List("a,", " ",
        /// "b") gives "a,\nb", so no comma is doubled or left dangling.
        /// </summary>
        static string List(params string[] parts)
        {
            return string.Join(",\n", parts.Select(p => p.Trim().TrimEnd(',')).Where(p => p.Length > 0));
        }
    }
}
