using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The tap sequencer polls the pointer, hands the touch to the highest-priority handler, and the camera's
    // tap control raycasts the colliders and sends them OnTouch(TouchEvent).
    public class TapDispatchTests
    {
        // A 1024x768 screen, camera 10 units before the origin: the origin is at screen (512, 384), one unit is ~66 px.
        static string Scene(string input)
        {
            // The $$ raw string keeps single braces as literal JSON. Only {{input}} is spliced in,
            // as a comma-separated list of input events.
            return $$"""
            {
              "frameRate": 30,
              "scenes": [ { "name": "Menu", "objects": [
                { "name": "Camera", "tag": "MainCamera", "position": [0, 0, -10], "components": [ { "type": "Camera" }, { "type": "CameraTapControl" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "choice", "components": [ { "type": "IntStoryVariable" } ] },
                { "name": "Choices", "components": [ { "type": "SetVariableBehaviour", "fields": { "variableName": "choice" } } ] },
                { "name": "Play", "components": [ { "type": "BoxCollider", "fields": { "size": [2, 1, 0.1] } },
                  { "type": "TouchBehaviour", "fields": { "draggable": true } },
                  { "type": "Button", "fields": { "stateNormal": { "ref": "Play/Normal" }, "stateOn": { "ref": "Play/On" },
                    "eventMessage": "SetValue", "eventReceivers": [ { "ref": "Choices" } ], "buttonData": "3" } } ] },
                { "name": "Normal", "parent": "Play" },
                { "name": "On", "parent": "Play", "active": false }
              ] } ],
              "input": [ {{input}} ]
            }
            """;
        }

        static int Choice()
        {
            // Reads the variable that the button's SetValue message writes. It stays 0 until a
            // click lands.
            return Build.FindInScenes("choice").GetComponent<IntStoryVariable>().value;
        }

        [Fact]
        public void ATapOnAButtonColliderClicksTheButton()
        {
            // The scene is loaded to 0.65 s, between the press at 0.5 s and the release at 0.8 s.
            // (520, 390) is about 0.1 unit from the origin, well inside the 2 x 1 collider.
            PlayerRun run = Game.Load(Scene("""
                { "time": 0.5, "mouse": "down", "x": 520, "y": 390 }, { "time": 0.8, "mouse": "up", "x": 520, "y": 390 }
                """), 0.65f);
            // While the button is held it shows its On state, but the value is sent only on
            // release.
            Assert.True(Build.FindInScenes("Play/On").activeSelf);
            Assert.Equal(0, Choice());

            // This runs to 0.95 s, past the release, so the tap clicks and buttonData "3" goes to
            // Choices.
            run.Step(0.3f);
            Assert.Equal(3, Choice());
            Assert.False(Build.FindInScenes("Play/On").activeSelf);
        }

        [Fact]
        public void DragsReleasesOutsideAndTouchesBesideTheButtonAreNoClicks()
        {
            // dragged off the button and released: BeginDrag, Drag, EndDrag, no Tap
            Game.Load(Scene("""
                { "time": 0.2, "mouse": "down", "x": 512, "y": 384 }, { "time": 0.3, "mouse": "move", "x": 560, "y": 384 },
                { "time": 0.4, "mouse": "move", "x": 700, "y": 384 }, { "time": 0.5, "mouse": "up", "x": 700, "y": 384 }
                """), 1f);
            // x = 560 is about 0.7 unit from the origin, still on the collider. x = 700 is about
            // 2.8 units out, past the collider's half-width of 1.
            Assert.Equal(0, Choice());
            Assert.False(Build.FindInScenes("Play/On").activeSelf);

            // not draggable: pressed on the button, released beside it gives Cancel
            Game.Load(Scene("""
                { "time": 0.2, "mouse": "down", "x": 512, "y": 384 }, { "time": 0.3, "mouse": "move", "x": 700, "y": 384 },
                { "time": 0.4, "mouse": "up", "x": 700, "y": 384 }
                """).Replace("\"draggable\": true", "\"draggable\": false"), 1f);
            Assert.Equal(0, Choice());

            // pressed beside the button and released on it: the touch was never the button's
            Game.Load(Scene("""
                { "time": 0.2, "mouse": "down", "x": 700, "y": 384 }, { "time": 0.3, "mouse": "move", "x": 512, "y": 384 },
                { "time": 0.4, "mouse": "up", "x": 512, "y": 384 }
                """), 1f);
            Assert.Equal(0, Choice());
        }
    }
}
