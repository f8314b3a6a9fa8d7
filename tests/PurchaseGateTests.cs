/*
 * Tests how an unbought product blocks areas. A paygate between the finished Intro and the Castle
 * holds the player and asks again on each tap until the castle product is marked bought. Until
 * then the map will not teleport into the Castle either. Scene builds the two areas, the paygate,
 * the area and product tables and any map entries. Area fetches an area's PlayerActionArea by
 * object name.
 */
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class PurchaseGateTests
    {
        const string Dlc = "com.solvovex.storytime.storybook2_dlc_all";

        const string Areas = """[ { "areaID": "intro", "storyBook": "purchase" }, { "areaID": "castle", "storyBook": "purchase" } ]""";

        /// <summary>
        /// The intro area belongs to a free product, so only the castle area is tied to the paid
        /// product.
        /// </summary>
        const string Products = """
            [ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] },
              { "productID": "com.solvovex.storytime.storybook2_dlc_all", "areaIDs": [ "castle" ] } ]
            """;

        static string Scene(string intro, string input = "", string map = "[]")
        {
            // The intro text is appended to the Intro area's fields, so it must start with a
            // comma. The first test uses it to make Paygate the next area after Intro.
            string objects = StoryGame.FinishedArea("Intro", "\"areaID\": { \"key\": \"intro\", \"storyBook\": \"purchase\", \"id\": \"intro\" }" + intro)
                + "," + StoryGame.Area("Castle", """
                "areaID": { "key": "castle", "storyBook": "purchase", "id": "castle" }, "storyStages": [ {} ]
                """, "Stage0") + """
                , { "name": "Paygate", "components": [ { "type": "PaygateActionArea", "fields": {
                      "productID": "com.solvovex.storytime.storybook2_dlc_all", "PreviousArea": { "ref": "Intro" }, "NextArea": { "ref": "Castle" } } } ] }
                """;
            return StoryGame.Json(objects, Areas, Products, input, map: map);
        }

        static PlayerActionArea Area(string name)
        {
            return Build.FindInScenes(name).GetComponent<PlayerActionArea>();
        }

        [Fact]
        public void APaygateAsksToBuyAndBlocksLeavingUntilItsProductIsBought()
        {
            // Each tap while the product is unbought logs one paygate request. At 1.5 s only the
            // tap at 1 s has happened.
            PlayerRun run = Game.Load(Scene(""", "NextArea": { "ref": "Paygate" }""", StoryGame.Tap(1f) + "," + StoryGame.Tap(2f)), 1.5f);
            Assert.Same(Area("Paygate"), Map.CurrentArea);
            Assert.Single(Runtime.Log, l => l.EndsWith("Paygate for: " + Dlc));
            Assert.False(GlobalFarmManagers.instance.actionAreaDB.IsProductPurchased(Dlc));

            // At 2.5 s the tap at 2 s has logged a second request, and the player is still at the
            // gate.
            run.Step(1f);
            Assert.Equal(2, Runtime.Log.Count(l => l.EndsWith("Paygate for: " + Dlc)));
            Assert.Same(Area("Paygate"), Map.CurrentArea);

            // UpdateProduct(Dlc, true, false) marks the product as bought. Half a second later the
            // player has moved on into Castle.
            GlobalFarmManagers.instance.actionAreaDB.UpdateProduct(Dlc, true, false);
            run.Step(0.5f);
            Assert.Same(Area("Castle"), Map.CurrentArea);
        }

        [Fact]
        public void TheMapRefusesToTeleportToAnAreaNotBought()
        {
            string map = """[ { "areaID": "castle", "areaKey": "castle", "storybookKey": "purchase", "areaName": "Castle", "teleportArea": { "ref": "Castle" } } ]""";
            PlayerRun run = Game.Load(Scene("", map: map), 0.5f);
            Map gameMap = GlobalFarmManagers.instance.map;

            // TeleportKey returns false and logs the failure while the castle product is unbought.
            Assert.False(gameMap.TeleportKey("castle"));
            Assert.Contains(Runtime.Log, l => l.EndsWith("Failed to teleport to: castle"));
            // Pressing the castle entry in the map GUI is refused too: a second later no teleport
            // is running and the player is still in Intro.
            Build.FindInScenes("GUI/MapGUI").SendMessage("OnMapAreaPress", new Button.Event(null, "castle", null));
            run.Step(1f);
            Assert.False(gameMap.IsTeleporting);
            Assert.Same(Area("Intro"), Map.CurrentArea);

            // Once the product is marked bought, the same key teleports the player into Castle.
            GlobalFarmManagers.instance.actionAreaDB.UpdateProduct(Dlc, true, false);
            Assert.True(gameMap.TeleportKey("castle"));
            run.Step(1f);
            Assert.Same(Area("Castle"), Map.CurrentArea);
        }
    }
}
