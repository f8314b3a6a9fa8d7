/*
 * Drives the analytics script nodes in two ways: through timed node entries in a loaded game's
 * input script, and directly through SendEvent, which runs a node in-process. Both tests judge the
 * outcome only by lines in Runtime.Log and by the node's "result" output, so they depend on the
 * exact text that the nodes log.
 */
using Analytics.ScriptingNodes;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class AnalyticsTests
    {
        /// <summary>
        /// Minimal one-scene game, loaded so that the runtime and its log exist before nodes are
        /// executed directly.
        /// </summary>
        const string Scene = """{ "frameRate": 10, "scenes": [ { "name": "Main", "objects": [ { "name": "Main" } ] } ] }""";

        /// <summary>
        /// Sets the three named inputs and runs Execute once, then returns the node so the caller
        /// can read its "result" output. Keys and values are paired by index.
        /// </summary>
        static AnalyticsSendEventScriptAction SendEvent(string name, string[] keys, object[] values)
        {
            var node = new AnalyticsSendEventScriptAction();
            node.SetInput("eventName", name);
            node.SetInput("parameterKeys", keys);
            node.SetInput("parameterValues", values);
            node.Execute();
            return node;
        }

        [Fact]
        public void ScriptNodesSendAnEventAndATransactionToUnityAnalytics()
        {
            // The graph runtime's part is played by the input script's node entries.
            Game.Load("""
                { "frameRate": 10, "scenes": [ { "name": "Main", "objects": [ { "name": "Main" } ] } ],
                  "input": [
                    { "time": 0.1, "node": "AnalyticsSendEventScriptAction", "inputs": { "eventName": "word_complete",
                        "parameterKeys": [ "word", "letters", "hinted" ], "parameterValues": [ "CAT", 3, false ] } },
                    { "time": 0.2, "node": "AnalyticsTransactionScriptAction", "inputs": { "productId": "story-pack-2", "amount": 2.99, "currency": "USD" } } ] }
                """, 0.5f);

            // Parameters are logged in key order, and the bool prints as False, as .NET formats
            // bool values.
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent word_complete {word=CAT, letters=3, hinted=False}"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("Analytics Send Event: result = True"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] Transaction story-pack-2 2.99 USD"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("Analytics Transaction: result = True"));
        }

        [Fact]
        public void MismatchedParametersSendNothingAndAnUnsupportedValueIsLeftOut()
        {
            Game.Load(Scene, 0.1f);

            // Two keys against one value: this mismatch makes result false and logs no
            // CustomEvent.
            var mismatched = SendEvent("area_left", new[] { "area", "stage" }, new object[] { "intro" });
            // The double at index 1 is reported as unsupported and dropped. The event still goes
            // out with only area=intro, and result is true.
            var unsupported = SendEvent("area_left", new[] { "area", "time" }, new object[] { "intro", 1.5 });
            var pooled = SendEvent("area_entered", new[] { "area" }, new object[] { "beach" });

            Assert.Equal(false, mismatched.GetOutput("result"));
            Assert.Equal(true, unsupported.GetOutput("result"));
            Assert.Contains(Runtime.Log, l => l.Contains("Unsupported parameter value at index[1]: System.Double"));
            // Exactly one area_left event in the log shows that the mismatched call sent nothing.
            Assert.Single(Runtime.Log, l => l.Contains("CustomEvent area_left"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent area_left {area=intro}"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent area_entered {area=beach}"));
        }
    }
}
