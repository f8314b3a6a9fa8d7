/*
 * Drives the parent gate on the map with scripted input. A tap on the parent options button opens
 * the ParentLock window, whose text names the swipe it asks for. Only a swipe that matches in both
 * direction and finger count closes the lock and opens the parent options. Swipe builds the touch
 * events, Scene puts them after the opening tap, and IsOpen reads a window's open flag.
 */
using System;
using Player;
using Xunit;

namespace Tests
{
    public class ParentalGateTests
    {
        // A swipe from the screen centre: down, two moves along (dx, dy), up.
        static string Swipe(float time, int dx, int dy, int touches)
        {
            // FormattableString.Invariant writes the float times with a dot in any culture, so the
            // JSON stays parseable. The midpoint uses integer halves: for dy -120 the moves pass y
            // 324 and then y 264. The closing up event carries no touches field.
            return FormattableString.Invariant($$"""
                { "time": {{time}}, "mouse": "down", "x": 512, "y": 384, "touches": {{touches}} },
                { "time": {{time + 0.1f}}, "mouse": "move", "x": {{512 + dx / 2}}, "y": {{384 + dy / 2}}, "touches": {{touches}} },
                { "time": {{time + 0.2f}}, "mouse": "move", "x": {{512 + dx}}, "y": {{384 + dy}}, "touches": {{touches}} },
                { "time": {{time + 0.3f}}, "mouse": "up", "x": {{512 + dx}}, "y": {{384 + dy}} }
                """);
        }

        // The map's parent options button (screen 62, 584) opens the gate; the seed makes its challenge "swipe down".
        static string Scene(string input)
        {
            // The Intro area is passed in as already finished. The parents button is added under
            // GUI, and its Button sends ParentOptionsButton to GUI/MapGUI.
            string objects = StoryGame.FinishedArea("Intro", """
                "areaID": { "key": "intro", "storyBook": "storybook", "id": "intro" }
                """) + """
                , { "name": "ParentsButton", "parent": "GUI", "position": [-450, 200, 0], "components": [
                      { "type": "BoxCollider", "fields": { "size": [100, 100, 10] } },
                      { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "ParentOptionsButton", "eventReceivers": [ { "ref": "GUI/MapGUI" } ] } } ] }
                """;
            // The opening tap comes at 0.5 s and the swipes at 1 s or later, so the gate is
            // already open when the first swipe starts.
            return StoryGame.Json(objects, input: StoryGame.Tap(0.5f, 62, 584) + "," + input);
        }

        static bool IsOpen(string path)
        {
            return Build.FindInScenes(path).GetComponent<GUIWindow>().isOpen;
        }

        [Fact]
        public void OnlyTheAskedTwoFingerSwipeOpensTheParentOptions()
        {
            // The three swipes are up with two fingers, down with one finger, and down with two
            // fingers. Loading to 0.9 s stops after the opening tap but before the first swipe,
            // which starts at 1 s.
            PlayerRun run = Game.Load(Scene(Swipe(1f, 0, 120, 2) + "," + Swipe(1.6f, 0, -120, 1) + "," + Swipe(2.2f, 0, -120, 2)), 0.9f);
            Assert.True(IsOpen("GUI/ParentLock"));
            Assert.Equal("Swipe down with two fingers", Build.FindInScenes("GUI/ParentLock/Text").GetComponent<RallanorTextMesh>().text);

            // At 2.1 s both wrong swipes have ended, at 1.3 s and 1.9 s, and the lock is still
            // open.
            run.Step(1.2f);
            Assert.True(IsOpen("GUI/ParentLock"));
            Assert.False(IsOpen("GUI/Parents/Options"));

            // At 3.1 s the matching swipe has ended, at 2.5 s.
            run.Step(1f);
            Assert.True(IsOpen("GUI/Parents/Options"));
            Assert.False(IsOpen("GUI/ParentLock"));
            // The farm camera is switched off while the options window is shown.
            Assert.False(GlobalFarmManagers.instance.farmCamera.camera.enabled);
        }
    }
}
