/*
 * Produces the JSON scene text that a test hands to Game, with the caller's pieces spliced into
 * fixed places of one shared layout. Managers hold the player manager, toy spawner and
 * action-button receiver. The Intro story area owns a single story stage whose body the caller
 * supplies. Its camera point, camera target and the Stage0 holder are always present, so callers
 * parent their actions under Intro/StoryActions/Stage0.
 */
namespace Tests
{
    // The game scene as game.json boots it (managers spawn the bee, which enters the story area "Intro"), with
    // the story's own assets, prefabs, scene objects and its one stage (its actions and conditions) put in.
    static class MediaGame
    {
        /// <summary>
        /// Each argument is raw JSON text. Assets and prefabs go ahead of fixed entries, area goes
        /// ahead of storyStages and extra follows frameRate, so each non-empty value must end with
        /// a comma. Stage is the inside of the one stage object, gui extends the GUI controller's
        /// fields, and objects come last in the scene list.
        /// </summary>
        public static string Build(string stage, string objects, string assets = "", string prefabs = "", string gui = "", string area = "", string extra = "")
        {
            // With $$ the single braces stay literal JSON and only doubled braces interpolate.
            // References name scene objects by slash path from the root, assets by name, and
            // prefabs by the name of their object.
            return $$"""
            {
              "frameRate": 30, {{extra}}
              "assets": [ {{assets}}
                { "type": "ActionAreaDatabase", "name": "areas", "fields": {
                    "actionAreas": [ { "areaID": "intro", "storyBook": "storybook" } ],
                    "productGroups": [ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] } ] } } ],
              "prefabs": [ {{prefabs}}
                { "objects": [ { "name": "Bee" } ] },
                { "objects": [ { "name": "Player", "tag": "Player", "components": [ { "type": "NavMeshAgent", "fields": { "speed": 2 } },
                    { "type": "PlayerStateMachine" }, { "type": "TapLayer" }, { "type": "Animator" }, { "type": "PlayerAnimationControl" },
                    { "type": "PlayerAvatar" }, { "type": "FarmPlayer" } ] } ] } ],
              "scenes": [ { "name": "Game", "objects": [
                { "name": "Camera Rig", "position": [0, 5, -10], "components": [ { "type": "FarmCamera", "fields": {
                    "defaultSettings": { "CameraSmoothMovement": true, "CameraSmoothRotation": true } } } ] },
                { "name": "Main Camera", "parent": "Camera Rig", "tag": "MainCamera", "components": [ { "type": "Camera" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController", "fields": { "guiCamera": { "ref": "GUI/GUI Camera" }, {{gui}} } } ] },
                { "name": "GUI Camera", "parent": "GUI", "position": [0, 0, -100], "components": [ { "type": "Camera", "fields": { "orthographic": true, "depth": 1 } },
                    { "type": "CameraRatioSelector" }, { "type": "GUICamera" }, { "type": "CameraTapControl" } ] },
                { "name": "Managers", "components": [
                    { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Camera Rig" }, "actionAreaDB": { "asset": "areas" },
                        "actionButtonNFC": { "ref": "Managers" } } },
                    { "type": "ActionButtonNFC" },
                    { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "Intro" }, "FarmCamera": { "ref": "Camera Rig" } } },
                    { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } } ] },
                { "name": "Spawn", "position": [0, 0, 2] },
                { "name": "Intro", "components": [ { "type": "StoryActionArea", "fields": { "areaID": { "key": "intro", "storyBook": "storybook", "id": "intro" },
                    {{area}} "storyStages": [ { {{stage}} } ], "cameraPoint": { "ref": "Intro/CameraPoint" }, "cameraTarget": { "ref": "Intro/CameraTarget" } } } ] },
                { "name": "CameraPoint", "parent": "Intro", "position": [0, 4, -8] },
                { "name": "CameraTarget", "parent": "Intro", "position": [0, 1, 0] },
                { "name": "StoryActions", "parent": "Intro" },
                { "name": "Stage0", "parent": "Intro/StoryActions" },
                {{objects}} ] } ]
            }
            """;
        }
    }
}
