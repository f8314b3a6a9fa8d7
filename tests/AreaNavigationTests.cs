/*
 * Checks how story areas hand over: following the next arrow, the lock on a next area that
 * requires an unfinished story or an unbought product, and teleporting by map key, which may first
 * load a scene group. Scenes are built from StoryGame helpers, where the area and product lists
 * decide which areas exist, what each requires and which are free. Each test reads the outcome
 * from Map.CurrentArea, the log and the active state of objects.
 */
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class AreaNavigationTests
    {
        /// <summary>
        /// Two area records in the given story book. Meadow names intro as requireAreaID, so meadow
        /// stays locked until intro's story is completed.
        /// </summary>
        static string Areas(string book)
        {
            return "[ { \"areaID\": \"intro\", \"storyBook\": \"" + book + "\" }, { \"areaID\": \"meadow\", \"storyBook\": \"" + book + "\", \"requireAreaID\": \"intro\" } ]";
        }

        /// <summary>
        /// One free product covering both areas, so meadow is never locked by purchase in the tests
        /// that use this list.
        /// </summary>
        const string FreeStories = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro", "meadow" ] } ]""";

        /// <summary>
        /// Meadow points back to Intro and has one empty stage. Its Stage0 object is the one
        /// checked for being active once meadow is entered.
        /// </summary>
        static string Meadow(string book)
        {
            return StoryGame.Area("Meadow", $$"""
                "areaID": { "key": "meadow", "storyBook": "{{book}}", "id": "meadow" }, "PreviousArea": { "ref": "Intro" }, "storyStages": [ {} ]
                """, "Stage0");
        }

        [Fact]
        public void TheNextArrowOfAFinishedAreaLeadsIntoTheNextArea()
        {
            string objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "intro", "storyBook": "navigation", "id": "intro" }, "NextArea": { "ref": "Meadow" }
                """) + "," + Meadow("navigation");
            // At 0.9 s, before the tap scheduled at 1 s, Intro is still the current area, and its
            // right arrow shows because its story is finished.
            PlayerRun run = Game.Load(StoryGame.Json(objects, Areas("navigation"), FreeStories, StoryGame.Tap(1f)), 0.9f);
            Assert.Same(Build.FindInScenes("Intro").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.True(StoryGame.Active("GUI/AreaControls/RightArrow"));

            // Stepping past the tap enters Meadow. lastAreaKey keeps the key of the area that was
            // left, Intro's stage object is switched off and Meadow's is switched on.
            run.Step(1f);
            Assert.Same(Build.FindInScenes("Meadow").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.Contains(Runtime.Log, l => l.EndsWith("Entering action area: Meadow"));
            Assert.Equal("intro", Map.lastAreaKey);
            Assert.False(StoryGame.Active("Intro/StoryActions/Stage0"));
            Assert.True(StoryGame.Active("Meadow/StoryActions/Stage0"));
        }

        [Fact]
        public void TheNextAreaIsLockedUntilThisStoryIsCompletedAndWhileItIsNotPurchased()
        {
            // Skipping a story that is not finished (auto forward) leaves the next area locked: it requires this one.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "locked-a", "id": "intro" }, "NextArea": { "ref": "Meadow" }, "canAutoForward": true,
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Wait" } ], "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/Never" } ] } ]
                """, "Stage0") + """
                , { "name": "Never", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "BoolStoryCondition" } ] },
                  { "name": "Wait", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                      "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/Never" } ] } } ] },
                """ + Meadow("locked-a");
            // Intro's only stage waits on and requires the Never condition, which nothing in this
            // scene sets. Its story therefore stays unfinished, and meadow's requireAreaID keeps
            // the next area locked.
            Game.Load(StoryGame.Json(objects, Areas("locked-a"), FreeStories, StoryGame.Tap(1f)), 2f);
            Assert.Contains(Runtime.Log, l => l.EndsWith("Error: Next area is locked"));
            Assert.Same(Build.FindInScenes("Intro").GetComponent<StoryActionArea>(), Map.CurrentArea);

            // A finished story whose next area belongs to a product not bought.
            objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "intro", "storyBook": "locked-b", "id": "intro" }, "NextArea": { "ref": "Meadow" }
                """) + "," + Meadow("locked-b");
            // Meadow is listed only under a second product without "free", so with intro completed
            // the lock can come only from meadow not being bought.
            string products = """
                [ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] },
                  { "productID": "com.solvovex.storytime.storybook2_dlc_all", "areaIDs": [ "meadow" ] } ]
                """;
            Game.Load(StoryGame.Json(objects, Areas("locked-b"), products, StoryGame.Tap(1f)), 2f);
            // Completion is recorded under book and area key. This separates this lock from the
            // requireAreaID lock above.
            Assert.True(PlayerProgression.HasCompletedStory("locked-b", "intro"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("Error: Next area is locked"));
            Assert.Same(Build.FindInScenes("Intro").GetComponent<StoryActionArea>(), Map.CurrentArea);
        }

        [Fact]
        public void TeleportingByKeyLoadsTheAreasSceneGroupAndEntersTheAreaAtItsStart()
        {
            // Lake requires the Forest scene group and names Lake/Start as the player start.
            string objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "intro", "storyBook": "teleport", "id": "intro" }
                """) + "," + StoryGame.Area("Lake", """
                "areaID": { "key": "lake", "storyBook": "teleport", "id": "lake" }, "requiredSceneGroups": [ "Forest" ],
                "playerStartPosition": { "ref": "Lake/Start" }, "storyStages": [ {} ]
                """, "Stage0") + """
                , { "name": "Start", "parent": "Lake", "position": [12, 0, 30] }
                """;
            // The map entry's teleportArea ties key "lake" to the Lake object.
            string map = """[ { "areaID": "lake", "areaKey": "lake", "storybookKey": "teleport", "areaName": "Lake", "teleportArea": { "ref": "Lake" } } ]""";
            string forest = """{ "name": "Forest", "objects": [ { "name": "Forest", "components": [ { "type": "SceneGroup" } ] }, { "name": "Tree", "parent": "Forest" } ] }""";
            string areas = """[ { "areaID": "intro", "storyBook": "teleport" }, { "areaID": "lake", "storyBook": "teleport" } ]""";
            string products = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro", "lake" ] } ]""";
            // The scenes argument adds a separate Forest scene. Forest/Tree is absent until that
            // group is loaded.
            PlayerRun run = Game.Load(StoryGame.Json(objects, areas, products, map: map, scenes: forest), 0.5f);
            Assert.Null(Build.FindInScenes("Forest/Tree"));

            // TeleportKey returns true when the teleport starts. Loading and entering take frames,
            // hence the 2 s step before the checks.
            Assert.True(GlobalFarmManagers.instance.map.TeleportKey("lake"));
            run.Step(2f);
            Assert.Contains(Runtime.Log, l => l.EndsWith("[RuntimeSceneManager] Loading group [Forest]"));
            Assert.NotNull(Build.FindInScenes("Forest/Tree"));
            Assert.Same(Build.FindInScenes("Lake").GetComponent<StoryActionArea>(), Map.CurrentArea);
            // The active character lands at Lake/Start's position (12, 0, 30). The teleport flag
            // and the screen fade are both cleared afterwards.
            Assert.Equal(new Vector3(12, 0, 30), GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter().characterObject.transform.position);
            Assert.False(GlobalFarmManagers.instance.map.IsTeleporting);
            Assert.False(ScreenFade.IsFaded);
        }

        [Fact]
        public void TeleportingToAMapAreaThatItsLoadedSceneGroupLacksEndsTheTeleportInTheCurrentArea()
        {
            string objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "intro", "storyBook": "teleport-missing", "id": "intro" }
                """) + """
                , { "name": "AreaManager", "components": [ { "type": "AreaManager", "fields": { "areas": [ { "areaName": "Lake", "sceneGroup": "Forest" } ] } } ] }
                """;
            // This map entry has no teleportArea, and the AreaManager only maps the area name Lake
            // to the Forest group, whose objects contain no Lake area.
            string map = """[ { "areaID": "lake", "areaKey": "lake", "storybookKey": "teleport-missing", "areaName": "Lake" } ]""";
            string forest = """{ "name": "Forest", "objects": [ { "name": "Forest", "components": [ { "type": "SceneGroup" } ] }, { "name": "Tree", "parent": "Forest" } ] }""";
            string areas = """[ { "areaID": "intro", "storyBook": "teleport-missing" }, { "areaID": "lake", "storyBook": "teleport-missing" } ]""";
            string products = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro", "lake" ] } ]""";
            PlayerRun run = Game.Load(StoryGame.Json(objects, areas, products, map: map, scenes: forest), 0.5f);

            Assert.True(GlobalFarmManagers.instance.map.TeleportKey("lake"));
            run.Step(2f);
            // The Forest group still loads, but with no Lake area to enter, the player stays in
            // Intro, and the teleport and fade both end.
            Assert.NotNull(Build.FindInScenes("Forest/Tree"));
            Assert.Same(Build.FindInScenes("Intro").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.False(GlobalFarmManagers.instance.map.IsTeleporting);
            Assert.False(ScreenFade.IsFaded);
        }
    }
}
