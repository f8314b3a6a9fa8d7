using Analytics.ScriptingNodes;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class AnalyticsTests
    {
        const string Scene = """{ "frameRate": 10, "scenes": [ { "name": "Main", "objects": [ { "name": "Main" } ] } ] }""";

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
            Game.Load(Scene, 0.1f);

            var sent = SendEvent("word_complete", new[] { "word", "letters", "hinted" }, new object[] { "CAT", 3, false });
            var purchase = new AnalyticsTransactionScriptAction();
            purchase.SetInput("productId", "story-pack-2");
            purchase.SetInput("amount", 2.99m);
            purchase.SetInput("currency", "USD");
            purchase.Execute();

            Assert.True(sent.IsDone);
            Assert.Equal(true, sent.GetOutput("result"));
            Assert.Equal(true, purchase.GetOutput("result"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent word_complete {word=CAT, letters=3, hinted=False}"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] Transaction story-pack-2 2.99 USD"));
        }

        [Fact]
        public void MismatchedParametersSendNothingAndAnUnsupportedValueIsLeftOut()
        {
            Game.Load(Scene, 0.1f);

            var mismatched = SendEvent("area_left", new[] { "area", "stage" }, new object[] { "intro" });
            var unsupported = SendEvent("area_left", new[] { "area", "time" }, new object[] { "intro", 1.5 });
            var pooled = SendEvent("area_entered", new[] { "area" }, new object[] { "beach" });

            Assert.Equal(false, mismatched.GetOutput("result"));
            Assert.Equal(true, unsupported.GetOutput("result"));
            Assert.Contains(Runtime.Log, l => l.Contains("Unsupported parameter value at index[1]: System.Double"));
            Assert.Single(Runtime.Log, l => l.Contains("CustomEvent area_left"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent area_left {area=intro}"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("[Analytics] CustomEvent area_entered {area=beach}"));
        }
    }
}
