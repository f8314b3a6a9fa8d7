/*
 * Places a GUI marker over a tracked world object and checks its position against an independent
 * projection. Scene sets up a perspective main camera on a FarmCamera rig at (0, 5, -10), an
 * orthographic UI camera at z -100, a Chest tracker and a Marker with a Bubble child. Marker
 * settings can be extended through markerFields. ExpectedMarker recomputes where the marker should
 * be: it projects the point through the main camera into viewport space and out again through the
 * UI camera. The tests then move the chest or hide it, step the run, and compare.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    // A GUI marker (ObjectGUILocator) stays over the world object it tracks (ObjectTracker), seen through the
    // GUI camera (GUICamera "UI"), and hides while the tracker is invisible.
    public class GUIMarkerTests
    {
        // ObjectTracker's registry is static and lives on between in-process runs, so each test tracks its own name.
        static string Scene(string name, string markerFields)
        {
            // markerFields is pasted straight after disableGUIObject, so any extra fields must
            // begin with a comma.
            return $$"""
            {
              "frameRate": 20,
              "scenes": [ { "name": "Game", "objects": [
                { "name": "Camera Rig", "position": [0, 5, -10], "components": [ { "type": "FarmCamera" } ] },
                { "name": "Main Camera", "parent": "Camera Rig", "tag": "MainCamera", "components": [ { "type": "Camera" } ] },
                { "name": "UI Camera", "position": [0, 0, -100], "components": [ { "type": "Camera", "fields": { "orthographic": true } },
                  { "type": "CameraRatioSelector" }, { "type": "GUICamera" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "Managers", "components": [ { "type": "GlobalFarmManagers", "fields": { "farmCamera": { "ref": "Camera Rig" } } } ] },
                { "name": "Chest", "position": [2, 0, 4], "components": [ { "type": "ObjectTracker", "fields": { "objectName": "{{name}}" } } ] },
                { "name": "Marker", "components": [ { "type": "ObjectGUILocator", "fields": { "objectName": "{{name}}", "objectOffset": [0, 1, 0],
                  "guiOffset": [0, 20, 0], "disableGUIObject": { "ref": "Marker/Bubble" } {{markerFields}} } } ] },
                { "name": "Bubble", "parent": "Marker", "components": [ { "type": "EmptyGUIObject", "fields": { "appearAnimation": "Scale", "animationTime": 0.2 } } ] }
              ] } ]
            }
            """;
        }

        /// <summary>
        /// World point to main-camera viewport, then viewport to UI-camera world space. z is set to
        /// -90, 10 units in front of the UI camera. guiOffset is added after projection, so it is
        /// in GUI units, not world units.
        /// </summary>
        static Vector3 ExpectedMarker(Vector3 world, Vector3 guiOffset)
        {
            Camera main = Camera.main;
            Camera gui = Build.FindInScenes("UI Camera").GetComponent<Camera>();
            Vector3 p = gui.ViewportToWorldPoint(main.WorldToViewportPoint(world));
            return new Vector3(p.x, p.y, -90f) + guiOffset;
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // A tolerance of 0.01 allows for float rounding in the two projections.
            Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " got " + actual);
        }

        [Fact]
        public void TheMarkerFollowsItsTrackedObjectOnScreenAndHidesWhileItIsInvisible()
        {
            PlayerRun run = Game.Load(Scene("chest", ""), 0.5f);
            Transform marker = Build.FindInScenes("Marker").transform;
            Transform chest = Build.FindInScenes("Chest").transform;
            GameObject bubble = Build.FindInScenes("Marker/Bubble");
            Assert.True(bubble.activeSelf);
            // objectOffset [0, 1, 0] in the scene matches the Vector3.up added here.
            AssertNear(ExpectedMarker(chest.position + Vector3.up, new Vector3(0, 20, 0)), marker.position);

            chest.position = new Vector3(-3, 0, 6);
            // The chest is moved directly, and two frames at 20 frames per second are enough for
            // the marker to follow.
            run.Step(0.1f);
            AssertNear(ExpectedMarker(chest.position + Vector3.up, new Vector3(0, 20, 0)), marker.position);

            chest.GetComponent<ObjectTracker>().isVisible = false;
            // 0.5 s is longer than the bubble's 0.2 s animation, so by then the hide has finished
            // and the bubble is deactivated.
            run.Step(0.5f);
            Assert.False(bubble.activeSelf);
        }

        [Fact]
        public void KeptOnScreenAnObjectOffScreenOrBehindTheCameraPinsTheMarkerInsideTheMarginsAndToTheFixedSide()
        {
            // the margin "in pixels" is divided by the GUI camera's world size (1226.7 x 920 at 4:3): 0.1 of the view
            PlayerRun run = Game.Load(Scene("bell", """
                , "keepOnScreen": true, "keepInsideMargin": [122.6667, 92], "outsideScreenFixedY": { "isFixed": true, "viewportPos": 0.2 }
                """), 0.2f);
            Transform chest = Build.FindInScenes("Chest").transform;
            // x = 40 at depth 14 from the camera is far off the right edge, so x is clamped to 1 -
            // 0.1 = 0.9. Because the point is off screen, y takes the fixed viewport position 0.2.
            chest.position = new Vector3(40, 0, 4);
            run.Step(0.1f);
            Camera gui = Build.FindInScenes("UI Camera").GetComponent<Camera>();
            Vector3 viewport = gui.WorldToViewportPoint(Build.FindInScenes("Marker").transform.position);
            Assert.Equal(0.9f, viewport.x, 3);
            Assert.Equal(0.2f, viewport.y, 3);

            // z = -40 is behind the camera at z -10. The marker still gets y 0.2, and x only has
            // to stay inside the 0.1 margins.
            chest.position = new Vector3(0, 0, -40);
            run.Step(0.1f);
            viewport = gui.WorldToViewportPoint(Build.FindInScenes("Marker").transform.position);
            Assert.Equal(0.2f, viewport.y, 3);
            Assert.InRange(viewport.x, 0.1f, 0.9f);
        }
    }
}
