using Xunit;

namespace Tests
{
    public class NemieTests
    {
        [Fact]
        public void ANemieFliesItsPathAndDraggedOntoItsSlotSnapsInAndIsCaught()
        {
            // Nemie A starts at (-6, 1, 0) and flies a path that ends at (-2, 1, 0), seen at screen (402, 384), where
            // the child picks it up and drags it onto slot A (let go 45 pixels beyond the slot: the nemie is held below
            // and left of the finger on a tablet). A story action waits for nemie A to be caught.
            string output = Game.Play(WordGame.Scene("""
                { "seconds": 7.5,
                  "objects": [
                    { "name": "PathA", "parent": "Intro/Actors", "components": [ { "type": "NemiePath", "fields": { "loopable": false } },
                        { "type": "PathConnector", "fields": { "paths": [ { "ref": "Intro/Actors/PathA" } ] } } ] },
                    { "name": "0", "parent": "Intro/Actors/PathA", "position": [-6, 1, 0] },
                    { "name": "1", "parent": "Intro/Actors/PathA", "position": [-4, 1.5, 0] },
                    { "name": "2", "parent": "Intro/Actors/PathA", "position": [-2, 1, 0] },
                    { "name": "Door", "active": false },
                    { "name": "CaughtA", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "NemieStoryCondition", "fields": { "waitForCharacters": "A" } } ] },
                    { "name": "OpenDoor", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "EnableDisableStoryAction", "fields": {
                        "gameObj": { "ref": "Door" }, "enableOrDisable": true, "waitForConditions": [ { "ref": "Intro/StoryActions/Stage0/CaughtA" } ] } } ] } ],
                  "fields": {
                    "Intro/StoryActions/Stage0/SpawnA|SpawnNemieStoryAction": { "spawnTransform": { "ref": "Intro/Actors/PathA/0" }, "nemieStartPath": { "ref": "Intro/Actors/PathA" } },
                    "Intro|StoryActionArea": { "storyStages": [ {
                      "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SpawnA" }, { "ref": "Intro/StoryActions/Stage0/SpawnB" },
                                        { "ref": "Intro/StoryActions/Stage0/Word" }, { "ref": "Intro/StoryActions/Stage0/OpenDoor" } ],
                      "stageConditions": [ { "ref": "Intro/StoryActions/Stage0/CaughtA" } ] } ] } },
                  "input": [
                    { "time": 5.0, "mouse": "down", "x": 402, "y": 384 },
                    { "time": 5.2, "mouse": "move", "x": 450, "y": 500 },
                    { "time": 5.4, "mouse": "move", "x": 507, "y": 679 },
                    { "time": 5.8, "mouse": "up", "x": 507, "y": 679 } ],
                  "print": [ "Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState" ] }
                """));

            // Slot A is filled and slot B is not, so the caught nemie counts for the first letter
            // only.
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState = [True, False]", output);
            // A caught nemie is removed from the scene, so no copy of it is left to print.
            Assert.DoesNotContain("Nemie_A(Clone)", output);
            // The door opens only after CaughtA is met, so this checks that catching the nemie
            // reaches the story condition.
            Assert.Contains("Door active=True", output);
        }

        [Fact]
        public void ANemieLetGoWithAFlickIsTossedAndFliesOffUnderPhysics()
        {
            // Nemie A is picked up, held still, then flicked to the right, 150 pixels a frame, and let go.
            string output = Game.Play(WordGame.Scene("""
                { "seconds": 3.5,
                  "input": [
                    { "time": 2.0, "mouse": "down", "x": 402, "y": 384 },
                    { "time": 2.2, "mouse": "move", "x": 420, "y": 400 },
                    { "time": 3.0, "mouse": "move", "x": 570, "y": 400 },
                    { "time": 3.05, "mouse": "move", "x": 720, "y": 400 },
                    { "time": 3.1, "mouse": "move", "x": 870, "y": 400 },
                    { "time": 3.15, "mouse": "up", "x": 870, "y": 400 } ],
                  "print": [ "Base_Nemie(Clone)/Nemie.IsBouncing", "Base_Nemie(Clone)/Rigidbody.isKinematic", "Base_Nemie(Clone)/Rigidbody.velocity",
                    "Intro/StoryActions/Stage0/Word/WordPromptStoryAction.FailedAttempts" ] }
                """));

            // This reads at 3.5 s, 0.35 s after the let go, so the nemie is still in flight.
            Assert.Contains("Base_Nemie(Clone)/Nemie.IsBouncing = True", output);
            // A kinematic body would ignore forces, so False means physics now moves the nemie
            // rather than the drag.
            Assert.Contains("Base_Nemie(Clone)/Rigidbody.isKinematic = False", output);
            // A zero velocity would mean the flick's speed was lost when the nemie was let go.
            Assert.DoesNotContain("Base_Nemie(Clone)/Rigidbody.velocity = (0.0, 0.0, 0.0)", output);
            // Let go away from the slots: no attempt at a letter.
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.FailedAttempts = 0", output);
        }
    }
}
