/*
 * Checks the exit dialogs in two ways. Game.Play runs the build as a separate process and matches
 * its printed lines (time-stamped log lines and the values listed under print). Game.Load runs in
 * process and reads scene objects, Runtime.Log and Runtime.QuitRequested. The last test changes
 * Runtime.Platform, which is shared by every in-process run, and sets it back to Android in a
 * finally block. This is safe only because parallel test runs are disabled for the assembly.
 */
using Player;
using Storytime;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The exit dialogs. ExitDialogue: a home button toggles its window; Escape while it is open confirms and
    // quits. ExitMenu: the UI home button opens the exit dialog (Android; no quitting on iPhone/tvOS); Escape quits.
    public class ExitDialogTests
    {
        [Fact]
        public void TheHomeButtonOpensTheExitDialogueAndEscapeThenQuitsTheGame()
        {
            // The Escape at 0.3 s comes while the window is closed and must not quit. The click at
            // (178, 634) hits Home at world (-400, 300): with 920 world units over 768 pixels,
            // -400 is about -334 px from the centre 512, giving 178, and 300 is about 250 px above
            // 384, giving 634.
            string output = Game.Play("""
                {
                  "frameRate": 20, "seconds": 5,
                  "scenes": [ { "name": "GUI", "objects": [
                    { "name": "GUI Camera", "position": [0, 0, -100], "components": [ { "type": "Camera", "fields": { "orthographic": true } },
                      { "type": "CameraRatioSelector" }, { "type": "CameraTapControl" } ] },
                    { "name": "GUI", "components": [ { "type": "StorytimeGUIController", "fields": { "ExitDialogue": { "ref": "Exit Dialogue" } } } ] },
                    { "name": "Exit Dialogue", "components": [ { "type": "ExitDialogue", "fields": { "window": { "ref": "Exit Window" } } } ] },
                    { "name": "Exit Window", "active": false, "components": [ { "type": "GUIWindow", "fields": { "appearAnimation": "Scale" } } ] },
                    { "name": "Home", "position": [-400, 300, 0], "scale": [80, 80, 1], "components": [ { "type": "BoxCollider" },
                      { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "Toggle", "eventReceivers": [ { "ref": "Exit Dialogue" } ] } } ] }
                  ] } ],
                  "input": [
                    { "time": 0.3, "key": "Escape" }, { "time": 0.4, "key": "Escape", "down": false },
                    { "time": 0.6, "mouse": "down", "x": 178, "y": 634 }, { "time": 0.7, "mouse": "up", "x": 178, "y": 634 },
                    { "time": 1.5, "key": "Escape" } ],
                  "print": [ "Exit Window/GUIWindow.isOpen", "Time.time" ]
                }
                """);

            // The quit is stamped 1.55, one 0.05 s frame at 20 frames per second after the Escape
            // at 1.5 s.
            Assert.Contains("[   1.55] Exit Dialogue: Application Quit", output);
            Assert.Contains("Exit Window/GUIWindow.isOpen = True", output);
            Assert.Contains("Time.time = 1.5", output);
        }

        [Fact]
        public void AnExitDialogueWindowLeftOpenInTheSceneIsHiddenAtStartSoTheFirstEscapeDoesNotQuit()
        {
            // Here the Exit Window is active in the scene as built, unlike the first test where it
            // starts inactive. An Escape at 0.5 s would quit if the dialogue treated that window
            // as open.
            Game.Load("""
                {
                  "frameRate": 20,
                  "scenes": [ { "name": "GUI", "objects": [
                    { "name": "Exit Dialogue", "components": [ { "type": "ExitDialogue", "fields": { "window": { "ref": "Exit Window" } } } ] },
                    { "name": "Exit Window", "components": [ { "type": "GUIWindow", "fields": { "appearAnimation": "Scale" } } ] }
                  ] } ],
                  "input": [ { "time": 0.5, "key": "Escape" }, { "time": 0.55, "key": "Escape", "down": false } ]
                }
                """, 1f);

            Assert.False(Build.FindInScenes("Exit Window").activeSelf);
            Assert.DoesNotContain(Runtime.Log, l => l.EndsWith("Exit Dialogue: Application Quit"));
            Assert.False(Runtime.QuitRequested);
        }

        /// <summary>
        /// Shared by both loads in the last test: Escape at 0.2 s with nothing open, a click on
        /// Home at 0.5 s, then Escape at 1.0 s.
        /// </summary>
        const string Menu = """
            {
              "frameRate": 20,
              "scenes": [ { "name": "GUI", "objects": [
                { "name": "Events", "components": [ { "type": "UnityEngine.EventSystems.EventSystem" } ] },
                { "name": "Exit Menu", "components": [ { "type": "ExitMenu", "fields": { "exitDialog": { "ref": "Exit Window" },
                  "launcherDialog": { "ref": "Launcher Window" }, "homeButton": { "ref": "Home" } } } ] },
                { "name": "Exit Window", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "Launcher Window", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "Home", "components": [ { "type": "UnityEngine.UI.Button" } ] }
              ] } ],
              "input": [ { "time": 0.2, "key": "Escape" }, { "time": 0.25, "key": "Escape", "down": false }, { "time": 0.5, "click": "Home" },
                         { "time": 1.0, "key": "Escape" } ]
            }
            """;

        [Fact]
        public void TheUIHomeButtonOpensTheExitMenuWhereEscapeQuitsButNotOnIPhone()
        {
            // Escape while the menu is closed does nothing; the click on the home button opens it.
            PlayerRun run = Game.Load(Menu, 0.45f);
            Assert.False(Build.FindInScenes("Exit Window").activeSelf);
            Assert.False(Runtime.QuitRequested);
            // Running on to 1.45 s covers the click at 0.5 s and the Escape at 1.0 s.
            run.Step(1f);
            Assert.True(Build.FindInScenes("Exit Window").GetComponent<GUIWindow>().isOpen);
            // Only the exit dialog opens; the launcher dialog stays inactive.
            Assert.False(Build.FindInScenes("Launcher Window").activeSelf);
            Assert.Contains(Runtime.Log, l => l.EndsWith("ExitMenu: ExitApplication"));
            Assert.True(Runtime.QuitRequested);

            Runtime.Platform = RuntimePlatform.IPhonePlayer;
            try
            {
                // On iPhone the Home button is not interactable, so the scripted click at 0.5 s
                // does nothing. Calling DisplayDialog directly shows that the dialog still stays
                // closed and Escape still does not quit.
                run = Game.Load(Menu, 0.45f);
                Assert.False(Build.FindInScenes("Home").GetComponent<UnityEngine.UI.Button>().interactable);
                Build.FindInScenes("Exit Menu").GetComponent<ExitMenu>().DisplayDialog();
                run.Step(1f);
                Assert.False(Build.FindInScenes("Exit Window").activeSelf);
                Assert.False(Runtime.QuitRequested);
            }
            finally
            {
                Runtime.Platform = RuntimePlatform.Android;
            }
        }
    }
}
