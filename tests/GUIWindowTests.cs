/*
 * Drives GUIWindow through an in-process run. Scene holds a 4:3 GUI camera, an inactive Options
 * window with a collider and a fading child Panel, and an inactive Map window. The tests call Show
 * or CloseTopWindow directly, or tap, step the run, and then check scale, alpha, the static
 * open-window stack and active state. The timings follow the 0.4 s animation time given for
 * Options.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    // GUI objects animate in and out, windows stack while open, and a tap reaches them through the tap pipeline.
    public class GUIWindowTests
    {
        // GUI camera 4:3: CameraRatioSelector makes it 460 high, so screen centre (512, 384) is world (0, 0).
        static string Scene(string input = "")
        {
            // Options scales to 400 × 300 around the origin, so its collider covers the screen
            // centre that the tap in the first test uses.
            return $$"""
            {
              "frameRate": 20,
              "scenes": [ { "name": "GUI", "objects": [
                { "name": "GUI Camera", "position": [0, 0, -100], "components": [ { "type": "Camera", "fields": { "orthographic": true } },
                  { "type": "CameraRatioSelector" }, { "type": "CameraTapControl" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "Options", "active": false, "position": [0, 0, 0], "scale": [400, 300, 1], "components": [ { "type": "BoxCollider" },
                  { "type": "GUIWindow", "fields": { "appearAnimation": "ScaleAlpha", "disappearAnimation": "Scale", "animationTime": 0.4, "closeOnTouch": true } } ] },
                { "name": "Panel", "parent": "Options", "components": [ { "type": "SpriteRenderer" } ] },
                { "name": "Map", "active": false, "position": [0, 300, 0], "components": [ { "type": "GUIWindow", "fields": { "appearAnimation": "Scale" } } ] }
              ] } ],
              "input": [ {{input}} ]
            }
            """;
        }

        [Fact]
        public void AShownWindowAnimatesInStacksOnTopAndATapClosesIt()
        {
            PlayerRun run = Game.Load(Scene("""
                { "time": 1.0, "mouse": "down", "x": 512, "y": 384 }, { "time": 1.1, "mouse": "up", "x": 512, "y": 384 }
                """), 0.1f);
            GUIWindow options = Build.FindInScenes("Options").GetComponent<GUIWindow>();
            // Show at 0.1 s; the 0.4 s appear animation runs until 0.5 s.
            options.Show();
            run.Step(0.2f);
            Assert.True(options.isTransitioning);
            // At 0.3 s the animation is half done, so x lies around 200 of 400 and the panel alpha
            // around 0.5 under ScaleAlpha.
            Assert.InRange(options.transform.localScale.x, 100f, 300f);
            Assert.InRange(Build.FindInScenes("Options/Panel").GetComponent<SpriteRenderer>().color.a, 0.25f, 0.75f);
            // While it is still transitioning, the window is not yet top of the stack.
            Assert.False(GUIWindow.IsWindowTop(options));

            // At 0.7 s the animation is over, and the exact end scale and alpha are set.
            run.Step(0.4f);
            Assert.Equal(new Vector3(400, 300, 1), options.transform.localScale);
            Assert.Equal(1f, Build.FindInScenes("Options/Panel").GetComponent<SpriteRenderer>().color.a);
            Assert.True(GUIWindow.IsWindowTop(options));
            Assert.Equal(1, GUIWindow.OpenWindowCount());

            // The tap at 1.0–1.1 s closes it because of closeOnTouch. At 1.2 s it is closed, but
            // the Scale disappear animation keeps it active.
            run.Step(0.5f);
            Assert.False(options.isOpen);
            Assert.True(options.gameObject.activeSelf);
            // By 1.7 s the 0.4 s disappear animation is over and the object is deactivated.
            run.Step(0.5f);
            Assert.False(options.gameObject.activeSelf);
            Assert.Equal(0, GUIWindow.OpenWindowCount());
        }

        [Fact]
        public void CloseTopWindowClosesOnlyTheLastOpenedWindow()
        {
            PlayerRun run = Game.Load(Scene(), 0.1f);
            GUIWindow options = Build.FindInScenes("Options").GetComponent<GUIWindow>();
            GUIWindow map = Build.FindInScenes("Map").GetComponent<GUIWindow>();
            options.Show(false);
            // Map is shown after Options, so at 0.6 s it is top of the stack.
            map.Show();
            run.Step(0.5f);
            Assert.Equal(2, GUIWindow.OpenWindowCount());
            Assert.True(GUIWindow.IsWindowTop(map));

            GUIWindow.CloseTopWindow();
            // Only Map is closed and deactivated; Options stays open and becomes top again.
            run.Step(0.5f);
            Assert.False(map.gameObject.activeSelf);
            Assert.True(options.isOpen);
            Assert.True(GUIWindow.IsWindowTop(options));
            Assert.Equal(1, GUIWindow.OpenWindowCount());
        }
    }
}
