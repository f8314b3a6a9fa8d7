using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Xunit;

namespace Tests
{
    // The word game scene of data/wordgame.json with a test's changes: "objects" are added to the scene, "fields"
    // ("Path/Of/Object|ComponentType": { ... }) are set on scene components, other keys are added to the build.
    static class WordGame
    {
        /// <summary>
        /// The scene file is read from the test's output directory, so data/wordgame.json must be
        /// copied there.
        /// </summary>
        public static string Scene(string changes)
        {
            // The data file may hold comments. The changes string is parsed without this option,
            // so it must not.
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip };
            JsonNode build = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "wordgame.json")), null, options);
            JsonArray objects = build["scenes"][0]["objects"].AsArray();
            foreach (var change in JsonNode.Parse(changes).AsObject())
            {
                if (change.Key == "fields")
                    foreach (var target in change.Value.AsObject())
                    {
                        string[] parts = target.Key.Split('|');
                        // An object's path is "parent/name", or just its name at the root. Single
                        // throws unless exactly one component of that type matches, so a wrong
                        // path or type fails the test.
                        JsonObject component = objects.Where(o => (o["parent"] == null ? "" : o["parent"] + "/") + o["name"] == parts[0])
                            .SelectMany(o => o["components"].AsArray()).Single(c => (string)c["type"] == parts[1]).AsObject();
                        // Creates the component's fields object when it has none, so the loop
                        // below has somewhere to write.
                        component["fields"] ??= new JsonObject();
                        // A System.Text.Json node can have only one parent, so values are cloned
                        // before they are attached.
                        foreach (var field in target.Value.AsObject())
                            component["fields"][field.Key] = field.Value.DeepClone();
                    }
                else if (change.Key == "objects" || build[change.Key] is JsonArray)
                {
                    // Arrays such as "input" are appended to rather than replaced. Keys that are
                    // not arrays in the build are overwritten.
                    JsonArray list = change.Key == "objects" ? objects : build[change.Key].AsArray();
                    foreach (JsonNode item in change.Value.AsArray())
                        list.Add(item.DeepClone());
                }
                else
                    build[change.Key] = change.Value.DeepClone();
            }
            return build.ToJsonString();
        }
    }

    public class WordPromptTests
    {
        [Fact]
        public void DraggingTheMatchingNemieOrTappingASlotFillsItAndTheFullWordEndsTheStage()
        {
            // Nemie A is dragged from (402, 384) and let go with the finger 45 pixels beyond slot A at (462, 634) (on a
            // tablet the nemie is held below and left of the finger); slot B at (562, 634) is tapped.
            string output = Game.Play(WordGame.Scene("""
                { "seconds": 5,
                  "fields": { "Intro/StoryActions/Stage0/Word|WordPromptStoryAction": { "completeOnGuiTouch": true } },
                  "input": [
                    { "time": 2.0, "mouse": "down", "x": 402, "y": 384 },
                    { "time": 2.2, "mouse": "move", "x": 450, "y": 500 },
                    { "time": 2.4, "mouse": "move", "x": 507, "y": 679 },
                    { "time": 2.8, "mouse": "up", "x": 507, "y": 679 },
                    { "time": 3.5, "mouse": "down", "x": 562, "y": 634 },
                    { "time": 3.6, "mouse": "up", "x": 562, "y": 634 } ],
                  "print": [ "Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState", "GUI/WordPrompt/LetterSlot(Clone)/SpriteRenderer.sprite",
                    "Intro/StoryActionArea.AreaDone", "WordPromptStoryAction.IsAnyActive" ] }
                """));

            // Both letters are filled, A by dragging and B by tapping.
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState = [True, True]", output);
            Assert.Contains("GUI/WordPrompt/LetterSlot(Clone)/SpriteRenderer.sprite = slot-full", output);
            // The word is done: its prompt is put away and the stage, the story's last, ends the story.
            Assert.Contains("WordPromptStoryAction.IsAnyActive = False", output);
            Assert.Contains("GUI/WordPrompt active=False", output);
            Assert.Contains("Intro/StoryActionArea.AreaDone = True", output);
            // Nemie A went into its slot and is gone; B, tapped into place, stays.
            Assert.DoesNotContain("Nemie_A(Clone)", output);
            // B stays where its slot put it.
            Assert.Contains("Base_Nemie(Clone)/Nemie_B(Clone) active=True position=(2.0, 1.0, 0.0)", output);
        }

        [Fact]
        public void ANemieDroppedOnAnotherLettersSlotIsAFailedAttemptAndGoesBackToItsPlace()
        {
            // Nemie A is dragged onto slot B at (562, 634) and let go there.
            string output = Game.Play(WordGame.Scene("""
                { "seconds": 4,
                  "input": [
                    { "time": 2.0, "mouse": "down", "x": 402, "y": 384 },
                    { "time": 2.2, "mouse": "move", "x": 500, "y": 500 },
                    { "time": 2.4, "mouse": "move", "x": 607, "y": 679 },
                    { "time": 3.2, "mouse": "up", "x": 607, "y": 679 } ],
                  "print": [ "Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState", "Intro/StoryActions/Stage0/Word/WordPromptStoryAction.FailedAttempts",
                    "Base_Nemie(Clone)/Nemie.IsBusy", "Base_Nemie(Clone)/Transform.position.x", "Base_Nemie(Clone)/Transform.position.y" ] }
                """));

            // (607, 679) is slot B plus the same 45 px finger offset, so the drop lands on B's
            // slot.
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.FailedAttempts = 1", output);
            Assert.Contains("Intro/StoryActions/Stage0/Word/WordPromptStoryAction.Word.LetterState = [False, False]", output);
            Assert.Contains("TemporaryAudioSource(wrong-spot) active=True", output);
            // The nemie is let go at 3.2 s and the output is printed at 4 s, so it has finished
            // going back by then.
            Assert.Contains("Base_Nemie(Clone)/Nemie.IsBusy = False", output);
            // (-2, 1) is the place nemie A goes back to.
            Assert.Contains("Base_Nemie(Clone)/Transform.position.x = -2", output);
            Assert.Contains("Base_Nemie(Clone)/Transform.position.y = 1", output);
        }
    }
}
