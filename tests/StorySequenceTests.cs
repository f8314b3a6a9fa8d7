/*
 * Builds the story game scene shared by several test classes and checks how a StoryActionArea runs
 * its stages. StoryGame assembles the game JSON. Json wraps the caller's objects in the shared
 * scene with managers, player prefab, map and story GUI. Area and FinishedArea write area objects
 * with camera points and stage folders, Tap writes mouse input aimed at the GUI buttons, and
 * Active reads an object's state in the hierarchy. The tests load a scene, step time, and check
 * props, GUI buttons, the current map area, logged area messages and the saved progress.
 */
using System;
using System.Linq;
using Player;
using SeldeNix;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The game scene of game.json (managers, bee spawn, first area "Intro") with the story GUI the areas talk to:
    // an orthographic GUI camera that taps reach (1 unit = 1 pixel, screen centre at 512,384), the area controls
    // with their next arrow at screen (962, 54) and reset button at (62, 54), the map GUI, progress bar, choices HUD,
    // word prompt, the IAP GUI (its buy prompt stays closed without a store), the parental gate (a modal window over
    // the whole screen) and the parent options.
    static class StoryGame
    {
        // A tap (down, then up a tenth of a second later) at a screen point; by default on the next arrow.
        public static string Tap(float time, int x = 962, int y = 54)
        {
            // FormattableString.Invariant writes a time of 2.5 as 2.5 and not 2,5, whatever the
            // machine culture. The default (962, 54) is RightArrow's GUI position (450, -330)
            // moved by the screen centre (512, 384); (62, 54) reaches ResetButton the same way.
            // The two events have no trailing comma, so the caller must join several taps with
            // commas.
            return FormattableString.Invariant($$"""
                { "time": {{time}}, "mouse": "down", "x": {{x}}, "y": {{y}} },
                { "time": {{time + 0.1f}}, "mouse": "up", "x": {{x}}, "y": {{y}} }
                """);
        }

        // objects: the areas and props (the starting area is the object "Intro"); areas/products: the ActionAreaDatabase.
        public static string Json(string objects, string areas = """[ { "areaID": "intro", "storyBook": "storybook" } ]""",
            string products = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] } ]""",
            string input = "", string print = "", string scenes = "", string assets = "", float seconds = 3, string map = "[]",
            string prefabs = "")
        {
            // Produces one document: a 30 fps run lasting seconds with seed 1, the area database
            // asset, the Bee and Player prefabs, and the Game scene. assets, prefabs and scenes
            // are added after a comma only when non-empty, so each must be a list with no leading
            // or trailing comma. objects goes last in the scene's list with nothing after it.
            // input and print are inserted into their arrays as given.
            return $$"""
            {
              "frameRate": 30, "seconds": {{seconds.ToString(System.Globalization.CultureInfo.InvariantCulture)}}, "seed": 1, "folders": { "persistentData": "save" },
              "assets": [
                { "type": "ActionAreaDatabase", "name": "areas", "fields": { "actionAreas": {{areas}}, "productGroups": {{products}} } }
                {{(assets == "" ? "" : "," + assets)}}
              ],
              "prefabs": [
                { "objects": [ { "name": "Bee" } ] },
                { "objects": [
                  { "name": "Player", "tag": "Player", "components": [
                      { "type": "NavMeshAgent", "fields": { "speed": 2 } }, { "type": "PlayerStateMachine" }, { "type": "TapLayer" },
                      { "type": "Animator" }, { "type": "PlayerAnimationControl", "fields": { "animator": { "ref": "Player" } } }, { "type": "PlayerAvatar" }, { "type": "FarmPlayer" } ] } ] }
                {{(prefabs == "" ? "" : "," + prefabs)}}
              ],
              "scenes": [
                { "name": "Game", "objects": [
                  { "name": "Main Camera", "tag": "MainCamera", "position": [0, 5, -10], "components": [ { "type": "Camera" }, { "type": "FarmCamera" } ] },
                  { "name": "Localization", "components": [ { "type": "LocalizationLoader" } ] },
                  { "name": "Managers", "components": [
                      { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Main Camera" },
                        "actionAreaDB": { "asset": "areas" }, "map": { "ref": "Map" } } },
                      { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "Intro" }, "FarmCamera": { "ref": "Main Camera" } } },
                      { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } },
                      { "type": "RuntimeSceneManager" } ] },
                  { "name": "Spawn", "position": [0, 0, 2] },
                  { "name": "Map", "components": [ { "type": "Map", "fields": { "fadeTime": 0.2, "fadedOutTime": 0.1, "areas": {{map}} } } ] },
                  { "name": "GUI", "components": [ { "type": "StorytimeGUIController", "fields": { "ChoicesHud": { "ref": "GUI/Choices" },
                      "ProgressBar": { "ref": "GUI/Progress" }, "Map": { "ref": "GUI/MapGUI" }, "guiCamera": { "ref": "GUI/Camera" },
                      "IAP": { "ref": "GUI/IAP" }, "ParentLock": { "ref": "GUI/ParentLock" }, "Parents": { "ref": "GUI/Parents" } } } ] },
                  { "name": "Camera", "parent": "GUI", "position": [0, 0, -10], "components": [
                      { "type": "Camera", "fields": { "orthographic": true, "orthographicSize": 384, "depth": 1 } }, { "type": "CameraTapControl" },
                      { "type": "GUICamera" } ] },
                  { "name": "Progress", "parent": "GUI", "components": [ { "type": "ProgressGUIController", "fields": { "window": { "ref": "GUI/Progress/Window" }, "progressBar": { "ref": "GUI/Progress/Bar" } } } ] },
                  { "name": "Window", "parent": "GUI/Progress", "active": false, "components": [ { "type": "GUIWindow" } ] },
                  { "name": "Bar", "parent": "GUI/Progress" },
                  { "name": "Choices", "parent": "GUI", "components": [ { "type": "ChoicesHudGUIController", "fields": { "choicesWindow": { "ref": "GUI/Choices/Window" } } } ] },
                  { "name": "Window", "parent": "GUI/Choices", "active": false, "components": [ { "type": "GUIWindow" } ] },
                  { "name": "WordPrompt", "parent": "GUI", "components": [ { "type": "WordPromptController" } ] },
                  { "name": "MapGUI", "parent": "GUI", "components": [ { "type": "MapGUIController", "fields": { "window": { "ref": "GUI/MapGUI/Window" }, "mapButton": { "ref": "GUI/MapGUI/MapButton" },
                      "playerMarker": { "ref": "GUI/MapGUI/Window/Marker" } } } ] },
                  { "name": "Window", "parent": "GUI/MapGUI", "active": false, "components": [ { "type": "GUIWindow" } ] },
                  { "name": "Marker", "parent": "GUI/MapGUI/Window", "components": [ { "type": "MapPlayerMarker", "fields": { "noNormalState": true } } ] },
                  { "name": "MapButton", "parent": "GUI/MapGUI", "position": [-450, 330, 0], "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                  { "name": "AreaControls", "parent": "GUI", "components": [ { "type": "AreaControlsGUIController", "fields": {
                      "rightArrow": { "ref": "GUI/AreaControls/RightArrow" }, "resetButton": { "ref": "GUI/AreaControls/ResetButton" }, "mapGUI": { "ref": "GUI/MapGUI" } } } ] },
                  { "name": "RightArrow", "parent": "GUI/AreaControls", "position": [450, -330, 0], "components": [
                      { "type": "BoxCollider", "fields": { "size": [100, 100, 10] } },
                      { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "NextAreaButton", "eventReceivers": [ { "ref": "GUI/AreaControls" } ] } } ] },
                  { "name": "ResetButton", "parent": "GUI/AreaControls", "position": [-450, -330, 0], "components": [
                      { "type": "BoxCollider", "fields": { "size": [100, 100, 10] } },
                      { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "ResetStoryButton", "eventReceivers": [ { "ref": "GUI/AreaControls" } ] } } ] },
                  { "name": "IAP", "parent": "GUI", "components": [ { "type": "IAPGUIController", "fields": { "PurchaseProductWindow": { "ref": "GUI/IAP/Buy" } } } ] },
                  { "name": "Buy", "parent": "GUI/IAP", "active": false, "components": [ { "type": "IAPPurchaseProductWindow" } ] },
                  { "name": "ParentLock", "parent": "GUI", "active": false, "components": [ { "type": "BoxCollider", "fields": { "size": [1024, 768, 10] } }, { "type": "ParentLockWindow", "fields": { "challengeText": { "ref": "GUI/ParentLock/Text" } } } ] },
                  { "name": "Text", "parent": "GUI/ParentLock", "components": [ { "type": "RallanorTextMesh" } ] },
                  { "name": "Parents", "parent": "GUI", "components": [ { "type": "GUIParentLayerController", "fields": {
                      "parentOptions": { "ref": "GUI/Parents/Options" }, "parentOptionsButton": { "ref": "GUI/Parents/OptionsButton" } } } ] },
                  { "name": "OptionsButton", "parent": "GUI/Parents", "active": false, "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                  { "name": "Options", "parent": "GUI/Parents", "active": false, "components": [ { "type": "IAPParentOptions", "fields": {
                      "productBoxes": [ { "ref": "GUI/Parents/Options/Box" } ], "productInfo": { "ref": "GUI/Parents/Options/Info" }, "buyAllButton": { "ref": "GUI/Parents/Options/BuyAll" } } } ] },
                  { "name": "Box", "parent": "GUI/Parents/Options", "components": [ { "type": "IAPParentProductBox", "fields": { "productID": "free-stories",
                      "FreeIcon": { "ref": "GUI/Parents/Options/Box/Free" }, "BoughtIcon": { "ref": "GUI/Parents/Options/Box/Bought" }, "LockedIcon": { "ref": "GUI/Parents/Options/Box/Locked" } } } ] },
                  { "name": "Free", "parent": "GUI/Parents/Options/Box" },
                  { "name": "Bought", "parent": "GUI/Parents/Options/Box" },
                  { "name": "Locked", "parent": "GUI/Parents/Options/Box" },
                  { "name": "Info", "parent": "GUI/Parents/Options", "components": [ { "type": "IAPParentProductInfo", "fields": {
                      "productPagePointer": { "ref": "GUI/Parents/Options/Info/Pointer" }, "buyButton": { "ref": "GUI/Parents/Options/Info/Buy" } } } ] },
                  { "name": "Pointer", "parent": "GUI/Parents/Options/Info" },
                  { "name": "Buy", "parent": "GUI/Parents/Options/Info", "active": false, "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                  { "name": "BuyAll", "parent": "GUI/Parents/Options", "active": false, "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                  {{objects}}
                ] }
                {{(scenes == "" ? "" : "," + scenes)}}
              ],
              "input": [ {{input}} ],
              "print": [ {{print}} ]
            }
            """;
        }

        // A story area with its camera point and target, and the given children of its StoryActions (Stage<N>, StageFinal).
        public static string Area(string name, string fields, params string[] stageNames)
        {
            // fields is followed by a comma and the camera refs, so it must be JSON members with
            // no trailing comma. The camera point and target are children of the area, and
            // StoryActions is the folder that the stage objects go under.
            string json = $$"""
                  { "name": "{{name}}", "components": [ { "type": "StoryActionArea", "fields": { {{fields}},
                      "cameraPoint": { "ref": "{{name}}/CameraPoint" }, "cameraTarget": { "ref": "{{name}}/CameraTarget" } } } ] },
                  { "name": "CameraPoint", "parent": "{{name}}", "position": [0, 4, -8] },
                  { "name": "CameraTarget", "parent": "{{name}}", "position": [0, 1, 0] },
                  { "name": "StoryActions", "parent": "{{name}}" }
            """;
            // Each stage is appended with a leading comma, so the result never ends in a comma and
            // callers continue with ", {". With no stage names, only the area, its camera objects
            // and StoryActions are returned.
            foreach (string stage in stageNames)
                json += $$""", { "name": "{{stage}}", "parent": "{{name}}/StoryActions" }""";
            return json;
        }

        // A story area with one stage whose only action is done at once (an EnableDisableStoryAction with no target).
        public static string FinishedArea(string name, string fields)
        {
            // storyStages is added to the caller's fields here, so callers pass only the other
            // area members. The Done path is built from name so it matches the Stage0 folder that
            // Area creates.
            return Area(name, fields + FormattableString.Invariant($$"""
                , "storyStages": [ { "stageActions": [ { "ref": "{{name}}/StoryActions/Stage0/Done" } ] } ]
                """), "Stage0") + FormattableString.Invariant($$"""
                , { "name": "Done", "parent": "{{name}}/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction" } ] }
                """);
        }

        public static bool Active(string path)
        {
            // activeInHierarchy is false for an object that is active itself but sits under an
            // inactive parent, so the assertions see what is actually shown.
            return Build.FindInScenes(path).activeInHierarchy;
        }
    }

    public class StorySequenceTests
    {
        [Fact]
        public void StageActionsRunInOrderGatedByTheContinueArrowAndTheCompletedStoryIsSaved()
        {
            // Lamp runs after 0.5 s; Door needs Lamp done and the Continue condition to hold. The
            // test expects the next arrow tap at 2 s to satisfy Continue, after which Stage1 turns
            // the bell on.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "sequence", "id": "intro" },
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Lamp" }, { "ref": "Intro/StoryActions/Stage0/Door" } ],
                                   "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/Continue" } ] },
                                 { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Bell" } ] } ]
                """, "Stage0", "Stage1") + """
                , { "name": "Lamp", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Lamp" }, "enableOrDisable": true, "actionDelay": 0.5 } } ] },
                  { "name": "Continue", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ContinueStoryCondition" } ] },
                  { "name": "Door", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Door" }, "enableOrDisable": true,
                      "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/Lamp" } ], "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/Continue" } ] } } ] },
                  { "name": "Bell", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Bell" }, "enableOrDisable": true } } ] },
                  { "name": "Props" },
                  { "name": "Lamp", "parent": "Props", "active": false },
                  { "name": "Door", "parent": "Props", "active": false },
                  { "name": "Bell", "parent": "Props", "active": false }
                """;
            // The completed story's progress is read back from this fresh LocalStorage.
            Storage.Active = new LocalStorage();
            PlayerRun run = Game.Load(StoryGame.Json(objects, input: StoryGame.Tap(2f)), 0.3f);
            // At 0.3 s the Stage1 folder object is already active, while the lamp is still waiting
            // out its 0.5 s delay.
            Assert.True(StoryGame.Active("Intro/StoryActions/Stage1"));
            Assert.False(StoryGame.Active("Props/Lamp"));

            // At 1.8 s the lamp is on, the door is still waiting for Continue, and the next arrow
            // is shown.
            run.Step(1.5f);
            Assert.True(StoryGame.Active("Props/Lamp"));
            Assert.False(StoryGame.Active("Props/Door"));
            Assert.True(StoryGame.Active("GUI/AreaControls/RightArrow"));

            // At 2.8 s, after the 2 s tap, the door and Stage1's bell are on and the story counts
            // as completed. The progress cell holds it in the storybook:[area] form also used in
            // StorageTests.
            run.Step(1f);
            Assert.True(StoryGame.Active("Props/Door"));
            Assert.True(StoryGame.Active("Props/Bell"));
            Assert.True(PlayerProgression.HasCompletedStory("sequence", "intro"));
            Assert.True(Storage.TryGetCellDataString("player_progress", out string progress));
            Assert.Contains("sequence:[intro]", progress);
        }

        [Fact]
        public void AnActionWaitingForAnyOfItsActionsGoesOnWhenALaterOneIsDone()
        {
            // Door waits for either Chime or Lamp, plus Continue. Chime is optional and waits on
            // the Rung condition, which nothing sets, so only the later-listed Lamp can finish and
            // release Door.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "any", "id": "intro" },
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Lamp" }, { "ref": "Intro/StoryActions/Stage0/Chime" }, { "ref": "Intro/StoryActions/Stage0/Door" } ],
                                   "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/Continue" } ] } ]
                """, "Stage0") + """
                , { "name": "Lamp", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Lamp" }, "enableOrDisable": true, "actionDelay": 0.5 } } ] },
                  { "name": "Rung", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                  { "name": "Chime", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Chime" }, "enableOrDisable": true, "isOptional": true, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/Rung" } ] } } ] },
                  { "name": "Continue", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ContinueStoryCondition" } ] },
                  { "name": "Door", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Props/Door" }, "enableOrDisable": true, "waitForAnyAction": true,
                      "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/Chime" }, { "ref": "Intro/StoryActions/Stage0/Lamp" } ],
                      "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/Continue" } ] } } ] },
                  { "name": "Props" },
                  { "name": "Lamp", "parent": "Props", "active": false },
                  { "name": "Chime", "parent": "Props", "active": false },
                  { "name": "Door", "parent": "Props", "active": false }
                """;
            // By 1.8 s Lamp is done and the next arrow is shown. After the 2 s tap the door opens,
            // while the chime never does.
            PlayerRun run = Game.Load(StoryGame.Json(objects, """[ { "areaID": "intro", "storyBook": "any" } ]""", input: StoryGame.Tap(2f)), 1.8f);
            Assert.True(StoryGame.Active("GUI/AreaControls/RightArrow"));

            run.Step(1f);
            Assert.True(StoryGame.Active("Props/Door"));
            Assert.False(StoryGame.Active("Props/Chime"));
        }

        [Fact]
        public void SkippingAnUnfinishedStoryFadesOutRunsItsFinalStageAndFadesInOnTheNextAreaWithoutCompletingIt()
        {
            // Stage0 can never finish because Wait waits on the Never condition, which nothing
            // sets. The test expects canAutoForward to let the 1 s tap skip the unfinished story,
            // and finalizeStage holds the Gift action to run when that happens.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "skip", "id": "intro" }, "NextArea": { "ref": "Meadow" }, "canAutoForward": true,
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Wait" } ], "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/Never" } ] } ],
                "finalizeStage": { "stageActions": [ { "ref": "Intro/StoryActions/StageFinal/Gift" } ] }
                """, "Stage0", "StageFinal") + """
                , { "name": "Never", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                  { "name": "Wait", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/Never" } ] } } ] },
                  { "name": "Gift", "parent": "Intro/StoryActions/StageFinal", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Gift" }, "enableOrDisable": true } } ] },
                  { "name": "Gift", "active": false },
                """ + StoryGame.Area("Meadow", """
                "areaID": { "key": "meadow", "storyBook": "skip", "id": "meadow" }, "PreviousArea": { "ref": "Intro" }, "storyStages": [ {} ]
                """, "Stage0");
            string areas = """[ { "areaID": "intro", "storyBook": "skip" }, { "areaID": "meadow", "storyBook": "skip" } ]""";
            string products = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro", "meadow" ] } ]""";
            // At 1.6 s, 0.6 s after the tap, the player is still in Intro and the gift is hidden.
            PlayerRun run = Game.Load(StoryGame.Json(objects, areas, products, StoryGame.Tap(1f)), 1.6f);
            Assert.Same(Build.FindInScenes("Intro").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.False(StoryGame.Active("Gift"));

            // At 2.4 s the final stage has shown the gift and Meadow is current, yet Intro is not
            // recorded as completed.
            run.Step(0.8f);
            Assert.True(StoryGame.Active("Gift"));
            Assert.Same(Build.FindInScenes("Meadow").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.False(PlayerProgression.HasCompletedStory("skip", "intro"));

            // By 3.9 s the screen fade around the move has finished.
            run.Step(1.5f);
            Assert.False(ScreenFade.IsFaded);
            Assert.False(ScreenFade.IsBusy);
        }

        [Fact]
        public void TheResetButtonOfAFinishedStoryRestartsItWithItsPropsPutBack()
        {
            // Light turns the lamp on after 0.5 s. The test expects the reset at 1 s to hide the
            // external lamp again and then re-enter Intro, which has a teleport target in the map
            // entry.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "reset", "id": "intro" }, "useRepeat": true, "externalObjects": [ { "ref": "Lamp" } ],
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Light" } ] } ]
                """, "Stage0") + """
                , { "name": "Light", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Lamp" }, "enableOrDisable": true, "actionDelay": 0.5 } } ] },
                  { "name": "Lamp", "active": false }
                """;
            string map = """[ { "areaID": "intro", "areaKey": "intro", "storybookKey": "reset", "areaName": "Intro", "teleportArea": { "ref": "Intro" } } ]""";
            // The tap at (62, 54) hits ResetButton rather than the next arrow.
            PlayerRun run = Game.Load(StoryGame.Json(objects, """[ { "areaID": "intro", "storyBook": "reset" } ]""", map: map,
                input: StoryGame.Tap(1f, 62, 54)), 0.9f);
            Assert.True(StoryGame.Active("Lamp"));
            Assert.True(StoryGame.Active("GUI/AreaControls/ResetButton"));

            // At 1.4 s Intro has been left and the lamp is back in its hidden starting state.
            run.Step(0.5f);
            Assert.Contains(Runtime.Log, l => l.EndsWith("Leaving action area: Intro"));
            Assert.False(StoryGame.Active("Lamp"));

            // At 2.4 s Intro has been entered a second time and Light has run again.
            run.Step(1f);
            Assert.Equal(2, Runtime.Log.Count(l => l.EndsWith("Entering action area: Intro")));
            Assert.True(StoryGame.Active("Lamp"));
        }

        [Fact]
        public void ARepeatableStoryStartsOverByItselfWhenFinished()
        {
            // Light turns the lamp on after 0.5 s, and Dim turns it off 0.5 s into the second
            // stage. No input is given, so any restart comes from the area itself.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "repeat", "id": "intro" }, "isRepeatable": true, "useRepeat": true,
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Light" } ] }, { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Dim" } ] } ]
                """, "Stage0", "Stage1") + """
                , { "name": "Light", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Lamp" }, "enableOrDisable": true, "actionDelay": 0.5 } } ] },
                  { "name": "Dim", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "gameObj": { "ref": "Lamp" }, "enableOrDisable": false, "actionDelay": 0.5 } } ] },
                  { "name": "Lamp", "active": false }
                """;
            // At 0.9 s the lamp is on from the first pass.
            PlayerRun run = Game.Load(StoryGame.Json(objects, """[ { "areaID": "intro", "storyBook": "repeat" } ]"""), 0.9f);
            Assert.True(StoryGame.Active("Lamp"));

            // By 1.2 s Dim has run and the area has logged its restart.
            run.Step(0.3f);
            Assert.False(StoryGame.Active("Lamp"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("Restarting action area: Intro"));

            // By 1.8 s the restarted first stage has turned the lamp back on.
            run.Step(0.6f);
            Assert.True(StoryGame.Active("Lamp"));
        }
    }
}
