/*
 * Checks what story progress writes to the save and reads back from it. The first test plays a
 * repeatable story: its reward and a resource-gated stage end in a saved completion. It then reads
 * the storage cells directly and starts again on the same folder. The second test finishes the
 * baseball story and checks the touch override secret. OpenSave starts an empty scene on a save
 * folder and synchronizes a new LocalStorage so the cells can be read.
 */
using System.IO;
using System.Text;
using Player;
using SeldeNix;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ProgressionTests
    {
        static PlayerRun OpenSave(string folder)
        {
            // The short empty run only opens the given folder as the save location.
            PlayerRun run = Game.Load("""{ "folders": { "persistentData": "save" }, "scenes": [ { "name": "Empty", "objects": [] } ] }""", 0.1f, folder);
            // A new LocalStorage is made active before Synchronize, so the storage calls that
            // follow read this folder's cells.
            Storage.Active = new LocalStorage();
            Assert.True(Storage.Synchronize());
            return run;
        }

        [Fact]
        public void ARewardedResourceOpensTheNextActionAndResourcesAndProgressAreSavedToTheStorageFile()
        {
            // A repeatable story (no auto-save): the reward gives dino food, which the next stage waits for before
            // giving two stars; the save action then marks the story completed.
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "farm", "storyBook": "progress", "id": "farm" }, "isRepeatable": true,
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Reward" } ] },
                                 { "stageActions": [ { "ref": "Intro/StoryActions/Stage1/Stars" }, { "ref": "Intro/StoryActions/Stage1/Save" } ],
                                   "stageConditions": [ { "ref": "Intro/StoryActions/Stage1/HasFood" } ] } ]
                """, "Stage0", "Stage1") + """
                , { "name": "Reward", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "RewardStoryProgressStoryAction", "fields": { "rewardTime": 0.5 } } ] },
                  { "name": "HasFood", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "ResourceStoryCondition", "fields": { "resourceName": "dino-food" } } ] },
                  { "name": "Stars", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "GiveTakeResourceStoryAction", "fields": {
                      "resourceName": "stars", "resourceValue": 2, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage1/HasFood" } ] } } ] },
                  { "name": "Save", "parent": "Intro/StoryActions/Stage1", "components": [ { "type": "SaveProgressStoryAction", "fields": {
                      "waitForActions": [ { "ref": "Intro/StoryActions/Stage1/Stars" } ] } } ] }
                """;
            string folder = Game.NewFolder();
            // AlwaysAllowTouch is printed to show that finishing this story leaves it false.
            string output = Game.Play(StoryGame.Json(objects, print: "\"Intro/StoryActionArea.AlwaysAllowTouch\""), folder);
            Assert.Contains("Intro/StoryActionArea.AlwaysAllowTouch = False", output);

            OpenSave(folder);
            Assert.True(Storage.TryGetCellDataString("player_progress", out string progress));
            // The single entry holds the storybook key and the completed farm area in brackets.
            Assert.Equal("progress:[farm]", progress);
            Assert.True(Storage.TryGetCellData("game_resources", out byte[] resources));
            // The game_resources cell is read in this order: an int that is 1, the entry count 2,
            // then for each entry a length-prefixed ASCII name and an int amount.
            using (var reader = new BinaryReader(new MemoryStream(resources), Encoding.ASCII))
            {
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal(2, reader.ReadInt32());
                Assert.Equal("dino-food", reader.ReadString());
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal("stars", reader.ReadString());
                Assert.Equal(2, reader.ReadInt32());
            }

            // A second start on the same save folder reads back the first run's resources and progress.
            output = Game.Play(StoryGame.Json(objects, print: "\"GameResources.resources\", \"PlayerProgression.storybooks.Count\"", seconds: 0.1f), folder);
            Assert.Contains("GameResources.resources = [[dino-food, 2], [stars, 2]]", output);
            Assert.Contains("PlayerProgression.storybooks.Count = 1", output);
        }

        [Fact]
        public void CompletingTheBaseballStoryUnlocksTouchWithASecretBoundToTheDevice()
        {
            string objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "baseball", "storyBook": "storybook", "id": "com.solvovex.storytime2.storybook_baseball" }
                """);
            // LocalStorage is made active before loading, so the secret lands in the store that
            // GetCellDataString reads.
            Storage.Active = new LocalStorage();
            Game.Load(StoryGame.Json(objects), 1f);

            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AlwaysAllowTouch);
            // Each character of the device identifier is XORed with the key character at the same
            // index modulo the key length. The key has 41 characters, so identifier character 41
            // uses key character 0 again.
            string key = "Failed to connect to NAT faciliator at %s", id = SystemInfo.deviceUniqueIdentifier;
            var secret = new StringBuilder();
            for (int i = 0; i < id.Length; i++)
                secret.Append((char)(id[i] ^ key[i % key.Length]));
            // The stored value must equal this exact string, which depends on the identifier of
            // the device running the test.
            Assert.Equal(secret.ToString(), Storage.GetCellDataString("OverrideAllowTouch"));
        }
    }
}
