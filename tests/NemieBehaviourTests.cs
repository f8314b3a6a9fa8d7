using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NemieBehaviourTests
    {
        // The word game with nemie A's look (the prefab Nemie_A, under the spawned nemie) holding its special
        // interaction and behaviours; nemie A, at screen (402, 384), is tapped.
        static string Scene(string nemieA, string print)
        {
            return WordGame.Scene($$"""
                { "seconds": 3.5,
                  "prefabs": [ { "objects": [ {{nemieA}} ] } ],
                  "input": [ { "time": 2.0, "mouse": "down", "x": 402, "y": 384 }, { "time": 2.1, "mouse": "up", "x": 402, "y": 384 } ],
                  "print": [ {{print}} ] }
                """);
        }

        // World positions of the two nemies (A, then B) from the player's hierarchy.
        static Vector3[] NemiePositions(string output)
        {
            return Regex.Matches(output, @"^Base_Nemie\(Clone\) active=True position=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)", RegexOptions.Multiline)
                .Select(m => new Vector3(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture),
                    float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture))).ToArray();
        }

        [Fact]
        public void ATappedNemieStartsTheBehaviourOfItsEntryForTheLettersAroundAndGivesItToTheOthers()
        {
            // With B around, A's entry for "B" is taken: a whirlwind that A and B fly together.
            string output = Game.Play(Scene("""
                { "name": "Nemie_A", "components": [
                    { "type": "NemieSpecialInteraction", "fields": {
                      "interactionEntries": [ { "nemieInteractionLetters": "B", "chance": 1, "availableBehaviours": [ { "ref": "Nemie_A" } ] } ] } },
                    { "type": "NemieTurnadoBehaviour" } ] }
                """, "\"Base_Nemie(Clone)/Nemie.ActiveBehaviour\""));

            Assert.Contains("Base_Nemie(Clone)/Nemie.ActiveBehaviour = Nemie_A(Clone) (NemieTurnadoBehaviour)", output);
            // B got the same behaviour added to it.
            Assert.Matches(@"Base_Nemie\(Clone\) active=True position=.*\[Transform, Rigidbody, SphereCollider, NemieOffset, UnitWaterEvents, Nemie, NemieTurnadoBehaviour\]", output);
            // Both left their places (-2, 1, 0) and (2, 1, 0) and circle, rising, around the point between them.
            Vector3[] nemies = NemiePositions(output);
            Assert.Equal(2, nemies.Length);
            foreach (Vector3 p in nemies)
            {
                Assert.True(p.y > 1.1f, "risen: " + p);
                Assert.InRange(new Vector2(p.x, p.z).magnitude, 1f, 1.9f);
            }
        }

        [Fact]
        public void AnEntryNeedingADefineTheNemieLacksIsPassedOverAndTheDefaultsArePickedByTheirChances()
        {
            // The whirlwind entry needs A to be "hungry"; the defaults speed A up by 5 (chance 0) or by 2 (chance 1).
            string output = Game.Play(Scene("""
                { "name": "Nemie_A", "components": [
                    { "type": "NemieSpecialInteraction", "fields": {
                      "interactionEntries": [ { "nemieInteractionLetters": "B", "chance": 1, "onlyWithDefines": [ "hungry" ], "availableBehaviours": [ { "ref": "Nemie_A" } ] } ],
                      "defaultBehaviours": [ { "chance": 0, "behaviour": { "ref": "Nemie_A/Fast" } }, { "chance": 1, "behaviour": { "ref": "Nemie_A/Quick" } } ] } },
                    { "type": "NemieTurnadoBehaviour" } ] },
                { "name": "Fast", "parent": "Nemie_A", "components": [ { "type": "NemieSpeedBehaviour", "fields": { "speedMod": 5 } } ] },
                { "name": "Quick", "parent": "Nemie_A", "components": [ { "type": "NemieSpeedBehaviour", "fields": { "speedMod": 2 } } ] }
                """, "\"Base_Nemie(Clone)/Nemie.SpeedMod\", \"Base_Nemie(Clone)/Nemie.ActiveBehaviour\""));

            Assert.Contains("Base_Nemie(Clone)/Nemie.SpeedMod = 3", output);
            Assert.Contains("Base_Nemie(Clone)/Nemie.ActiveBehaviour = null", output);
            Assert.DoesNotContain("Nemie, NemieTurnadoBehaviour]", output);
        }

        [Fact]
        public void AColourChangeOnANemieWithoutASkinnedMeshRunsItsTimeAndEnds()
        {
            string output = Game.Play(Scene("""
                { "name": "Nemie_A", "components": [
                    { "type": "NemieSpecialInteraction", "fields": { "defaultBehaviours": [ { "chance": 1, "behaviour": { "ref": "Nemie_A" } } ] } },
                    { "type": "NemieChangeColorBehaviour", "fields": { "changeColors": [ [1, 0, 0, 1] ], "activeTime": 1 } } ] }
                """, "\"Base_Nemie(Clone)/Nemie.ActiveBehaviour\""));

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("Base_Nemie(Clone)/Nemie.ActiveBehaviour = null", output);
        }

        [Fact]
        public void APoopLandingOnASlopeTipsForwardDownTheSlopeItFaces()
        {
            // Nemie A poops at once; the poop, turned to face +x, falls onto ground that slopes 20 degrees down towards +x
            // and tips forward, its nose down the slope.
            string output = Game.Play(WordGame.Scene("""
                { "seconds": 3.5,
                  "layers": { "8": "Ground" },
                  "prefabs": [ { "objects": [ { "name": "Poop", "rotation": [0, 90, 0] } ] },
                    { "objects": [ { "name": "Nemie_A", "components": [
                      { "type": "NemieSpecialInteraction", "fields": { "defaultBehaviours": [ { "chance": 1, "behaviour": { "ref": "Nemie_A" } } ] } },
                      { "type": "NemiePoopBehaviour", "fields": { "poopPrefab": { "prefab": "Poop" }, "groundLayers": [ "Ground" ], "activeTime": 1 } } ] } ] } ],
                  "objects": [ { "name": "Slope", "layer": 8, "position": [-2, 0, 0], "rotation": [0, 0, -20],
                    "components": [ { "type": "BoxCollider", "fields": { "size": [4, 0.2, 4] } } ] } ],
                  "input": [ { "time": 2.0, "mouse": "down", "x": 402, "y": 384 }, { "time": 2.1, "mouse": "up", "x": 402, "y": 384 } ],
                  "print": [ "Poop(Clone)/Transform.position", "Poop(Clone)/Transform.forward" ] }
                """));

            Assert.Contains("Poop(Clone)/Transform.position = (-2.0, 0.1, 0.0)", output);
            Assert.Contains("Poop(Clone)/Transform.forward = (1.0, -0.2, 0.0)", output);
        }
    }
}
