/*
 * Drives the device status bar with scripted device connect and disconnect events in an in-process
 * run, then reads back which sprite sits in which slot. Scene builds a one-scene build: a
 * DeviceEvents object with a status icon prefab and a connected/disconnected sprite pair per
 * device type, plus a device-input warning whose window starts active. Icons inspects the children
 * of DeviceStatus, so each assertion depends on how far the run has been stepped. Game.Load runs
 * the first span and each run.Step continues from there, so times add up: 0.7 s, then 2.2 s, then
 * 6.7 s.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DeviceStatusTests
    {
        /// <summary>
        /// The $$ raw string keeps single braces as JSON and splices the caller's input events in
        /// through {{input}}.
        /// </summary>
        static string Scene(string input)
        {
            return $$"""
            {
              "frameRate": 20,
              "assets": [
                { "type": "Sprite", "name": "pen-on" }, { "type": "Sprite", "name": "pen-off" },
                { "type": "Sprite", "name": "reader-on" }, { "type": "Sprite", "name": "reader-off" }
              ],
              "prefabs": [ { "objects": [ { "name": "StatusIcon", "components": [ { "type": "SpriteRenderer" }, { "type": "DeviceStatusIcon" } ] } ] } ],
              "scenes": [ { "name": "Game", "objects": [
                { "name": "DeviceStatus", "components": [ { "type": "DeviceEvents", "fields": {
                    "statusIconPrefab": { "prefab": "StatusIcon" },
                    "deviceSprites": [
                      { "deviceType": "Pen", "connectedSprite": { "asset": "pen-on" }, "disconnectedSprite": { "asset": "pen-off" } },
                      { "deviceType": "Reader", "connectedSprite": { "asset": "reader-on" }, "disconnectedSprite": { "asset": "reader-off" } } ] } } ] },
                { "name": "NoDeviceWarning", "components": [ { "type": "DeviceInputWarning", "fields": {
                    "window": { "ref": "NoDeviceWarning/Window" }, "enableOnNonMobile": [], "disableOnNonMobile": [] } } ] },
                { "name": "Window", "parent": "NoDeviceWarning", "components": [ { "type": "GUIWindow" } ] }
              ] } ],
              "input": [ {{input}} ]
            }
            """;
        }

        // The icons under DeviceStatus: "sprite@x,y" in slot order.
        static string[] Icons()
        {
            Transform status = Build.FindInScenes("DeviceStatus").transform;
            // Slot order comes from sorting by local x, not from child order, so an icon added
            // later still lands in its slot position.
            return Enumerable.Range(0, status.childCount).Select(i => status.GetChild(i))
                .OrderBy(t => t.localPosition.x)
                .Select(t => t.GetComponent<SpriteRenderer>().sprite.name + "@" + t.localPosition.x + "," + t.localPosition.y).ToArray();
        }

        [Fact]
        public void ConnectingAndDisconnectingDevicesSlidesStatusIconsInAndOut()
        {
            PlayerRun run = Game.Load(Scene("""
                { "time": 0.2, "device": "Pen", "name": "pen 1" },
                { "time": 0.4, "device": "Reader", "name": "reader 1" },
                { "time": 1.0, "device": "Pen", "name": "pen 1", "connected": false }
                """), 0.7f);

            // Half way through its slide the pen icon rises from below its slot; the reader takes the next slot.
            string[] icons = Icons();
            // At 0.7 s both devices (connected at 0.2 s and 0.4 s) have icons; slots are 120 apart
            // in x.
            Assert.Equal(2, icons.Length);
            Assert.StartsWith("pen-on@0,", icons[0]);
            Assert.StartsWith("reader-on@120,", icons[1]);
            float penY = Build.FindInScenes("DeviceStatus").transform.GetChild(0).localPosition.y;
            // The range excludes 0, so the pen icon must still be moving towards its slot; both
            // slot checks use StartsWith because y is still changing.
            Assert.InRange(penY, -119f, -1f);

            // The pen goes: its icon slides out and a "disconnected" icon takes its slot; the reader icon stays.
            run.Step(1.5f);
            // At 2.2 s the pen-off icon from 1.0 s has settled, so every y is exactly 0.
            Assert.Equal(new[] { "pen-off@0,0", "reader-on@120,0" }, Icons());

            // Icons leave after their life time (5 s).
            run.Step(4.5f);
            // At 6.7 s even the newest icon, the one created at 1.0 s, is more than 5 s old.
            Assert.Empty(Icons());
            // The "no device" warning stays closed: the code treats every build as one that needs no device.
            Assert.False(Build.FindInScenes("NoDeviceWarning/Window").activeSelf);
        }

        [Fact]
        public void OnlyTheFirstDeviceOfAKindToConnectAndTheLastToLeaveShowAnIcon()
        {
            PlayerRun run = Game.Load(Scene("""
                { "time": 0.1, "device": "Pen", "name": "pen 1" },
                { "time": 0.2, "device": "Pen", "name": "pen 2" },
                { "time": 1.5, "device": "Pen", "name": "pen 1", "connected": false },
                { "time": 2.5, "device": "Pen", "name": "pen 2", "connected": false }
                """), 2f);
            // At 2.0 s pen 2's connect at 0.2 s added no second icon, and pen 1 leaving at 1.5 s
            // while pen 2 stayed added no pen-off icon.
            Assert.Equal(new[] { "pen-on@0,0" }, Icons());

            run.Step(2f);
            // At 4.0 s pen 2, the last pen, has left, so the off icon replaces the on icon in slot
            // 0 instead of taking a new slot.
            Assert.Equal(new[] { "pen-off@0,0" }, Icons());
        }
    }
}
