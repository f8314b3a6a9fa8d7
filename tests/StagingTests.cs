/*
 * Checks the story actions that create and remove props. A SpawnStoryAction makes a prefab copy
 * under an ID, a CopyStoryAction clones that object into another parent once the spawn is done,
 * and a DespawnStoryAction removes what a spawn made. The scene is two areas built with
 * StoryGame.Area and StoryGame.Json. The run is advanced with Step, and objects are looked up by
 * their spawned IDs through StoryActionArea.FindObject.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StagingTests
    {
        [Fact]
        public void AStageSpawnsCopiesAndDespawnsPropsAndLeavingTheAreaRemovesTheCopy()
        {
            // Stage 0 spawns an apple on the table (made hidden when the area is entered) and copies it into the
            // basket; stage 1 despawns the apple. The copy stays until the player leaves for the next area.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "staging", "id": "intro" }, "NextArea": { "ref": "Meadow" },
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Spawn" }, { "ref": "Intro/StoryActions/Stage0/Copy" } ] },
                                 { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Despawn" } ] } ]
                """, "Stage0", "Stage1") + """
                , { "name": "Spawn", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "SpawnStoryAction", "fields": {
                      "spawnPrefab": { "prefab": "Apple" }, "spawnTransform": { "ref": "Intro/Table" }, "spawnedID": "staging-apple", "actionDelay": 0.5 } } ] },
                  { "name": "Copy", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "CopyStoryAction", "fields": {
                      "copyObjectID": "staging-apple", "spawnedID": "staging-copy", "parentTransform": { "ref": "Intro/Basket" },
                      "newPosition": true, "localPosition": [0, 1, 0], "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/Spawn" } ] } } ] },
                  { "name": "Despawn", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "DespawnStoryAction", "fields": {
                      "spawnActions": [ { "ref": "Intro/StoryActions/Stage0/Spawn" } ], "actionDelay": 1 } } ] },
                  { "name": "Table", "parent": "Intro", "position": [3, 1, 4] },
                  { "name": "Basket", "parent": "Intro", "position": [-2, 0, 5] },
                """ + StoryGame.Area("Meadow", """
                "areaID": { "key": "meadow", "storyBook": "staging", "id": "meadow" }, "PreviousArea": { "ref": "Intro" }, "storyStages": [ {} ]
                """, "Stage0");
            string areas = """[ { "areaID": "intro", "storyBook": "staging" }, { "areaID": "meadow", "storyBook": "staging" } ]""";
            string products = """[ { "productID": "free-stories", "free": true, "areaIDs": [ "intro", "meadow" ] } ]""";
            string apple = """{ "objects": [ { "name": "Apple", "components": [ { "type": "MeshRenderer" } ] } ] }""";
            // Tap(2.5) presses the next arrow at 2.5 s, after stage 1 has had time to despawn the
            // apple. The extra prefab list supplies the "Apple" that Spawn names. After the 0.3 s
            // load the apple already exists but is inactive, since Spawn's 0.5 s delay has not
            // passed.
            PlayerRun run = Game.Load(StoryGame.Json(objects, areas, products, StoryGame.Tap(2.5f), prefabs: apple), 0.3f);
            GameObject spawned = StoryActionArea.FindObject("staging-apple");
            Assert.Equal("Apple(Clone)", spawned.name);
            Assert.False(spawned.activeSelf);

            // At 1.0 s the apple is shown at the table. The copy's position is the basket's (-2,
            // 0, 5) plus the requested local offset (0, 1, 0), giving (-2, 1, 5).
            run.Step(0.7f);
            Assert.True(spawned.activeSelf);
            Assert.Equal(new Vector3(3, 1, 4), spawned.transform.position);
            GameObject copy = StoryActionArea.FindObject("staging-copy");
            Assert.Same(Build.FindInScenes("Intro/Basket").transform, copy.transform.parent);
            Assert.Equal(new Vector3(-2, 1, 5), copy.transform.position);

            // At 2.0 s stage 1 has despawned the apple. Comparing with == null uses Unity's
            // destroyed-object check, so it holds even though the C# reference is still kept. The
            // copy is a separate object and survives.
            run.Step(1f);
            Assert.True(spawned == null);
            Assert.Null(StoryActionArea.FindObject("staging-apple"));
            Assert.True(copy != null);

            // At 3.0 s the 2.5 s tap has moved the player to Meadow, and leaving Intro has
            // destroyed the copy as well.
            run.Step(1f);
            Assert.Same(Build.FindInScenes("Meadow").GetComponent<StoryActionArea>(), Map.CurrentArea);
            Assert.True(copy == null);
            Assert.Null(StoryActionArea.FindObject("staging-copy"));
        }
    }
}
