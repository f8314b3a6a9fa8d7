/*
 * Taps world objects, or fakes taps with scanned discs, in an actor game built by ActorGame.Build,
 * then checks what each interactable does over time. Stage puts an Idle player-state action under
 * Stage0. Scene always lists that action as a stage action and can add one more by name, together
 * with extra assets and input (more), area fields and prefabs. Taps turns a list of times into
 * mouse down/up pairs at the screen centre, where the tested object sits. Each test loads to a
 * moment just after a tap, checks the immediate effect, then steps past the effect's duration and
 * checks that it has ended.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class InteractablesTests
    {
        // The first story stage puts the player in the idle state, where a tap interacts with what it hits.

        const string Stage = """
            { "name": "Stage0", "parent": "Intro/StoryActions" },
            { "name": "Idle", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "PlayerSetStateStoryAction" } ] },
            """;

        // A flower in front of the camera (at the screen centre) that wiggles, pops and glows when tapped.
        const string Flower = Stage + """
            { "name": "Flower", "position": [0, 1, 0], "components": [
                { "type": "BoxCollider" }, { "type": "Animator" }, { "type": "MeshRenderer", "fields": { "sharedMaterial": { "asset": "Leaf" } } },
                { "type": "InteractableAnimation", "fields": { "animator": { "ref": "Flower" }, "animationTriggers": [ "Wiggle" ], "interactionSound": { "asset": "pop" },
                    "interactionRenderers": [ { "ref": "Flower" } ], "interactionMaterials": [ { "material": { "asset": "Glow" }, "useTimer": true, "activeTime": 1 } ] } } ] }
            """;

        /// <summary>
        /// The pop clip lasts 0.5 s. The trailing comma is there because the text is spliced ahead
        /// of more JSON.
        /// </summary>
        const string FlowerAssets = """
            "assets": [ { "type": "AudioClip", "name": "pop", "fields": { "length": 0.5 } }, { "type": "Material", "name": "Leaf" }, { "type": "Material", "name": "Glow" } ],
            """;

        /// <summary>
        /// Each time t gives a press at the screen centre and a release 0.3 s later; for example,
        /// 0.5 gives down at 0.5 and up at 0.8.
        /// </summary>
        static string Taps(params float[] times) => "\"input\": [ " + string.Join(", ", times.Select(t =>
            $$"""{ "time": {{t}}, "mouse": "down", "x": 512, "y": 384 }, { "time": {{t + 0.3f}}, "mouse": "up", "x": 512, "y": 384 }""")) + " ],";

        /// <summary>
        /// action names a second action under Stage0 that becomes a stage action alongside Idle.
        /// </summary>
        static string Scene(string objects, string more, string action = null, string area = "", string prefabs = "") =>
            ActorGame.Build("""{ "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Idle" }""" +
                (action == null ? "" : $$""", { "ref": "Intro/StoryActions/Stage0/{{action}}" }""") + " ] }", objects, prefabs, more: more, area: area);

        [Fact]
        public void TappingAFlowerWigglesItPlaysItsSoundAndGlowsForAWhile()
        {
            // The tap is at 0.5–0.8 s and the check is at 0.9 s. The Glow material has a 1 s timer
            // and the sound lasts 0.5 s, so by 1.9 s both have ended.
            PlayerRun run = Game.Load(Scene(Flower, FlowerAssets + Taps(0.5f)), 0.9f);

            GameObject flower = Build.FindInScenes("Flower");
            Assert.True(flower.GetComponent<Animator>().GetBool("Wiggle"));
            Assert.Equal("Glow", flower.GetComponent<Renderer>().sharedMaterial.name);
            Assert.True(Build.FindInScenes("TemporaryAudioSource(pop)").GetComponent<AudioSource>().isPlaying);

            run.Step(1f);
            Assert.Equal("Leaf", flower.GetComponent<Renderer>().sharedMaterial.name);
            Assert.Null(Build.FindInScenes("TemporaryAudioSource(pop)"));
        }

        [Fact]
        public void ATappedActorSaysItsLineFromTheResourcesAndIgnoresTapsWhileBusy()
        {
            string bunny = Stage + """
                { "name": "Greet", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "ActorInteractStoryAction", "fields": { "actor": { "ref": "Bunny" },
                    "events": [ { "audioClips": [ { "soundID": "Hi" } ], "animTriggerName": "Wave", "busyTime": 1.5 } ] } } ] },
                { "name": "Bunny", "position": [0, 1, 0], "components": [
                    { "type": "BoxCollider" }, { "type": "Animator" }, { "type": "StoryAgent" }, { "type": "UnitInteraction", "fields": { "unitType": "bunny" } } ] }
                """;
            string assets = """
                "assets": [ { "type": "AudioClip", "name": "mc_bunny_hi", "resource": "Sounds/MC/bunny/mc_bunny_hi", "fields": { "length": 5 } } ],
                """;
            // Busy time is 1.5 s from the first tap at 0.5 s, so the tap at 1.2 s is ignored and
            // only one line plays by 1.8 s.
            PlayerRun run = Game.Load(Scene(bunny, assets + Taps(0.5f, 1.2f, 2.3f), "Greet"), 1.8f);

            int Lines() => Runtime.SceneObjects().Count(o => o.name == "TemporaryAudioSource(mc_bunny_hi)");
            Assert.True(Build.FindInScenes("Bunny").GetComponent<Animator>().GetBool("Wave"));
            Assert.Equal(1, Lines());
            Assert.Contains(Runtime.Log, l => l.EndsWith("Unable to find audio [Bye] for character [bunny]."));

            run.Step(1f);
            // At 2.8 s the tap at 2.3 s falls after the busy time. Because the clip lasts 5 s, the
            // first source still exists, so there are two.
            Assert.Equal(2, Lines());
        }

        [Fact]
        public void ATappedTurtleEggHatchesWithItsSoundAndGoes()
        {
            string egg = Stage + """
                { "name": "Egg", "position": [0, 1, 0], "components": [
                    { "type": "BoxCollider" }, { "type": "TurtleEgg", "fields": { "eggTransform": { "ref": "Egg" }, "babyTurtlePrefab": { "prefab": "Baby Turtle" }, "interactionSound": { "asset": "pop" } } } ] }
                """;
            // The hatch at 0.5 s clones the Baby Turtle prefab. By 2.1 s the egg object has been
            // destroyed.
            PlayerRun run = Game.Load(Scene(egg, FlowerAssets + Taps(0.5f),
                prefabs: """{ "objects": [ { "name": "Baby Turtle", "components": [ { "type": "BabyTurtle" } ] } ] }"""), 0.9f);

            Assert.NotNull(Build.FindInScenes("Baby Turtle(Clone)"));
            Assert.NotNull(Build.FindInScenes("TemporaryAudioSource(pop)"));
            run.Step(1.2f);
            Assert.Null(Build.FindInScenes("Egg"));
        }

        [Fact]
        public void TheAreasActionDiscFakesATapOnItsInteractableAndOtherDiscsDoNot()
        {
            // Only the "cast" disc is mapped to the flower in the area's nfcInteractables; "jump"
            // at 0.5 s has no entry.
            string scans = """ "input": [ { "time": 0.5, "nfc": "jump" }, { "time": 1, "nfc": "cast" } ], """;
            PlayerRun run = Game.Load(Scene(Flower, FlowerAssets + scans,
                area: """ "nfcInteractables": [ { "nfcDisk": "cast", "interactables": [ { "ref": "Flower" } ] } ] """), 0.9f);

            Animator flower = Build.FindInScenes("Flower").GetComponent<Animator>();
            Assert.False(flower.GetBool("Wiggle"));
            // The cast scan at 1.0 s falls between 0.9 s and 1.2 s, and only then does the flower
            // wiggle.
            run.Step(0.3f);
            Assert.True(flower.GetBool("Wiggle"));
            Assert.NotNull(Build.FindInScenes("TemporaryAudioSource(pop)"));
        }
    }
}
