/*
 * Checks that a FadeScreenStoryAction can hide a change made during the fade. The screen fades out
 * over 0.5 s, stays black for 0.5 s and fades back in over 0.5 s. A MaterialStoryAction swaps the
 * barn's material at 0.6 s, inside the black period.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StoryEffectsTests
    {
        [Fact]
        public void AFadeActionBlacksOutTheScreenWhileTheBarnIsRepaintedThenFadesBackIn()
        {
            string objects = StoryGame.Area("Intro", """
                "areaID": { "key": "intro", "storyBook": "effects", "id": "intro" },
                "storyStages": [ { "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Fade" }, { "ref": "Intro/StoryActions/Stage0/Paint" } ] } ]
                """, "Stage0") + """
                , { "name": "Fade", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "FadeScreenStoryAction", "fields": {
                      "fadeType": "FadeOutAndIn", "fadeOutTime": 0.5, "fadedTime": 0.5, "fadeInTime": 0.5 } } ] },
                  { "name": "Paint", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "MaterialStoryAction", "fields": {
                      "renderer": { "ref": "Barn" }, "material": { "asset": "red" }, "actionDelay": 0.6 } } ] },
                  { "name": "Barn", "components": [ { "type": "MeshRenderer", "fields": { "sharedMaterials": [ { "asset": "wood" } ] } } ] }
                """;
            string materials = """{ "type": "Material", "name": "wood" }, { "type": "Material", "name": "red" }""";
            PlayerRun run = Game.Load(StoryGame.Json(objects, assets: materials), 0.3f);
            Renderer barn = Build.FindInScenes("Barn").GetComponent<Renderer>();
            Assert.Equal("wood", barn.sharedMaterials[0].name);

            // At 0.8 s the screen is black, the barn is already red, and the area is still waiting
            // on the fade.
            run.Step(0.5f);
            Assert.True(ScreenFade.IsFaded);
            Assert.Equal("red", barn.sharedMaterials[0].name);
            Assert.False(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);

            // At 2.0 s the 1.5 s fade is over, so ScreenFade is neither faded nor busy and the
            // area is done.
            run.Step(1.2f);
            Assert.False(ScreenFade.IsFaded);
            Assert.False(ScreenFade.IsBusy);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
        }
    }
}
