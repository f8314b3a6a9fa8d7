/*
 * Checks the story HUD: a progress bar shown with a step count, story actions that advance it, and
 * a counting number that appears and then fades. Scene is built once with MediaGame.Build from the
 * stage actions, the GUI objects and their sprites. The test loads it, steps time, and reads the
 * bar's scale, the notch positions and the number's sprite and colour.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class StoryHudTests
    {
        // The story shows a progress bar of 4 steps, fills two of them (the second a second later) and then shows
        // the counting number 2.
        static readonly string Scene = MediaGame.Build(
            """
            "stageActions": [ { "ref": "Intro/StoryActions/Stage0/ShowBar" }, { "ref": "Intro/StoryActions/Stage0/Step1" },
                              { "ref": "Intro/StoryActions/Stage0/Step2" }, { "ref": "Intro/StoryActions/Stage0/Count" } ]
            """,
            """
            { "name": "Progress", "parent": "GUI", "components": [ { "type": "ProgressGUIController", "fields": { "window": { "ref": "GUI/Progress/Window" },
                "progressBarSteps": { "ref": "GUI/Progress/Window/Steps" }, "progressBar": { "ref": "GUI/Progress/Window/Bar" }, "progressSmoothTime": 0.1 } } ] },
            { "name": "Window", "parent": "GUI/Progress", "active": false, "components": [ { "type": "GUIWindow", "fields": { "animationTime": 0.2 } } ] },
            { "name": "Bar", "parent": "GUI/Progress/Window" },
            { "name": "Steps", "parent": "GUI/Progress/Window", "components": [ { "type": "ProgressBarSteps", "fields": { "sprite": { "asset": "notch" }, "barWidth": 300 } } ] },
            { "name": "Number", "parent": "GUI", "components": [ { "type": "SpriteRenderer", "fields": { "sharedMaterial": { "asset": "Sprites-Default" } } }, { "type": "CountingHudNumber", "fields": {
                "numberSprites": [ { "asset": "zero" }, { "asset": "one" }, { "asset": "two" } ] } } ] },
            { "name": "ShowBar", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ShowStoryProgressStoryAction", "fields": {
                "showType": "Show", "progressMaxValue": 4 } } ] },
            { "name": "Step1", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "IncreaseStoryProgressStoryAction", "fields": {
                "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/ShowBar" } ] } } ] },
            { "name": "Step2", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "IncreaseStoryProgressStoryAction", "fields": {
                "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/Step1" } ], "actionDelay": 1 } } ] },
            { "name": "Count", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "CountingHudStoryAction", "fields": {
                "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/Step2" } ], "number": 2 } } ] },
            """,
            """{ "type": "Material", "name": "Sprites-Default" }, { "type": "Sprite", "name": "notch" }, { "type": "Sprite", "name": "zero" }, { "type": "Sprite", "name": "one" }, { "type": "Sprite", "name": "two" },""",
            gui: """ "ProgressBar": { "ref": "GUI/Progress" }, "CountingNumber": { "ref": "GUI/Number" }, """);

        [Fact]
        public void TheStoryFillsTheProgressBarStepByStepAndFlashesTheCountingNumber()
        {
            PlayerRun run = Game.Load(Scene, 0.8f);
            Transform window = Build.FindInScenes("GUI/Progress/Window").transform;
            Assert.True(window.gameObject.activeSelf);
            // With progressMaxValue 4, one step fills a quarter of the bar, so its x scale is 0.25
            // after Step1.
            Assert.Equal(0.25f, window.Find("Bar").localScale.x, 2);
            Transform steps = window.Find("Steps");
            // Four steps get three notches between them. barWidth 300 divided by 4 is 75 per step,
            // so the notches sit at 75, 150 and 225.
            Assert.Equal(new[] { 75f, 150f, 225f }, Enumerable.Range(0, steps.childCount).Select(i => steps.GetChild(i).localPosition.x));
            Assert.All(Enumerable.Range(0, steps.childCount), i => Assert.Equal("notch", steps.GetChild(i).GetComponent<SpriteRenderer>().sprite.name));

            // By 1.5 s Step2 has run after its 1 s delay, so the bar is at 2/4 = 0.5 and the
            // number shows "two" almost opaque.
            run.Step(0.7f);
            Assert.Equal(0.5f, window.Find("Bar").localScale.x, 2);
            SpriteRenderer number = Build.FindInScenes("GUI/Number").GetComponent<SpriteRenderer>();
            Assert.Equal("two", number.sprite.name);
            Assert.True(number.material.GetColor("_Color").a > 0.5f);

            // By 3.0 s the number's alpha has fallen below 0.05.
            run.Step(1.5f);
            Assert.True(number.material.GetColor("_Color").a < 0.05f);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }
    }
}
