/*
 * Checks camera movement along tracks: the intro flight run by a TrackCameraExecuter, and a story
 * action that flies the game camera along a path. The flight test plays a whole scene and matches
 * its printed text report with strings and a regex. The story test loads a live run and reads the
 * camera's transform between steps.
 */
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class CameraTests
    {
        /// <summary>
        /// Passes when the two vectors are less than 0.05 apart, and shows both in the failure
        /// message.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 0.05f, expected + " != " + actual);
        }

        // After two seconds in the bee's story area, the story flies the game camera along its camera path
        // (ending turned to the right) with a narrower field of view.
        static readonly string StoryScene = MediaGame.Build(
            """ "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Fly" } ] """,
            """
            { "name": "Fly", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "MoveCameraStoryAction", "fields": { "actionDelay": 2,
                "track": { "ref": "CameraPath" }, "customFov": true, "fovValue": 40, "MovementSpeed": 4, "stepSize": 1, "ignoreInterpolation": true } } ] },
            { "name": "CameraPath", "components": [ { "type": "Track", "fields": { "loopable": false } } ] },
            { "name": "0", "parent": "CameraPath", "position": [0, 4, -8] },
            { "name": "1", "parent": "CameraPath", "position": [4, 4, -8] },
            { "name": "2", "parent": "CameraPath", "position": [8, 4, -4], "rotation": [0, 90, 0] },
            """);

        // The intro flight: the game camera flies along a track turned to the east, with taps at 1.0, 1.1, 1.2 and 1.3 s.
        static string FlightScene(string seconds)
        {
            // seconds sets how long Game.Play runs, so one scene text gives snapshots at different
            // times. The print list names the component fields that the report includes.
            return $$"""
            {
              "frameRate": 30, "seconds": {{seconds}},
              "input": [ { "time": 1.0, "mouse": "down", "x": 10, "y": 10 }, { "time": 1.04, "mouse": "up", "x": 10, "y": 10 },
                         { "time": 1.1, "mouse": "down", "x": 10, "y": 10 }, { "time": 1.14, "mouse": "up", "x": 10, "y": 10 },
                         { "time": 1.2, "mouse": "down", "x": 10, "y": 10 }, { "time": 1.24, "mouse": "up", "x": 10, "y": 10 },
                         { "time": 1.3, "mouse": "down", "x": 10, "y": 10 }, { "time": 1.34, "mouse": "up", "x": 10, "y": 10 } ],
              "scenes": [ { "name": "Game", "objects": [
                { "name": "Camera Rig", "components": [ { "type": "FarmCamera" } ] },
                { "name": "Main Camera", "parent": "Camera Rig", "tag": "MainCamera", "components": [ { "type": "Camera" } ] },
                { "name": "GUI Camera", "components": [ { "type": "Camera", "fields": { "orthographic": true } }, { "type": "GUICamera" } ] },
                { "name": "Intro Flight", "rotation": [0, 90, 0], "components": [ { "type": "Track", "fields": { "initInAwake": true, "loopable": false } } ] },
                { "name": "0", "parent": "Intro Flight", "position": [0, 10, 0] },
                { "name": "1", "parent": "Intro Flight", "position": [0, 10, 10] },
                { "name": "2", "parent": "Intro Flight", "position": [0, 10, 20] },
                { "name": "3", "parent": "Intro Flight", "position": [0, 10, 30] },
                { "name": "Intro", "components": [ { "type": "TrackCameraExecuter", "fields": { "startOnAwake": true, "track": { "ref": "Intro Flight" },
                    "speed": 0.1, "cameraFov": 50 } } ] } ] } ],
              "print": [ "Camera Rig/TrackCamera.speed", "Camera Rig/FarmCamera.enabled", "Camera Rig/FarmCamera.OverrideControlNodes",
                         "Camera Rig/Main Camera/Camera.fieldOfView", "GUI Camera/Camera.enabled", "Camera Rig/Transform.forward" ]
            }
            """;
        }

        [Fact]
        public void TheIntroFlightRunsAlongItsTrackWithTheGUIOffAndTapsSpeedItUpThenSkipIt()
        {
            string flying = Game.Play(FlightScene("1.15"));
            // Reads the rig's x from the report; y 10 and z 0 pin it to the track. The track runs
            // along +x because the parent's 90° yaw turns the points' local z offsets of 0 to 30
            // into world x.
            float x = float.Parse(Regex.Match(flying, @"Camera Rig active=True position=\(([\d.]+), 10\.0, 0\.0\)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            // At 1.15 s the rig has left the start but has not reached the second point at x 10.
            Assert.InRange(x, 0.5f, 5f);
            Assert.Contains("Camera Rig/Transform.forward = (1.0, 0.0, 0.0)", flying);
            // By 1.15 s the taps at 1.0 and 1.1 have raised the speed from the configured 0.1 to
            // 0.9.
            Assert.Contains("Camera Rig/TrackCamera.speed = 0.9", flying);
            Assert.Contains("Camera Rig/FarmCamera.enabled = False", flying);
            Assert.Contains("Camera Rig/Main Camera/Camera.fieldOfView = 50", flying);
            Assert.Contains("GUI Camera/Camera.enabled = False", flying);

            // By 1.5 s, after all four taps, the flight has been skipped to the track's end at x
            // 30. Control returns to FarmCamera with OverrideControlNodes set, and the GUI camera
            // is back on.
            string landed = Game.Play(FlightScene("1.5"));
            Assert.Contains("Camera Rig active=True position=(30.0, 10.0, 0.0) [Transform, FarmCamera]", landed);
            Assert.Contains("Camera Rig/FarmCamera.OverrideControlNodes = True", landed);
            Assert.Contains("Camera Rig/FarmCamera.enabled = True", landed);
            Assert.Contains("GUI Camera/Camera.enabled = True", landed);
            Assert.DoesNotContain("Exception", flying + landed);
        }

        [Fact]
        public void TheGameCameraGoesToTheAreaCameraPointThenTheStoryFliesItAlongItsCameraPath()
        {
            // At 1.9 s, before the action's 2 s delay, the camera sits at the area camera point
            // (0, 4, -8), looking down along (0, -2, 8) normalized.
            PlayerRun run = Game.Load(StoryScene, 1.9f);
            FarmCamera farmCamera = Build.FindInScenes("Camera Rig").GetComponent<FarmCamera>();
            Near(new Vector3(0, 4, -8), farmCamera.transform.position);
            Near(new Vector3(0, -2, 8).normalized, farmCamera.transform.forward);

            // At 3.1 s the action has switched the camera setting to TRACK, moved off the start
            // point, and narrowed the field of view below 55 on its way to 40.
            run.Step(1.2f);
            Assert.Equal(GameSettings.CameraMode.TRACK, GameSettings.CameraSetting);
            Assert.True(farmCamera.transform.position.x > 1f);
            Assert.True(farmCamera.camera.fieldOfView < 55f);

            // By 6.1 s the camera has reached the last point and taken its 90° yaw, so it faces
            // +x. The FOV override is cleared and the area's story is done.
            run.Step(3f);
            Near(new Vector3(8, 4, -4), farmCamera.transform.position);
            Near(Vector3.right, farmCamera.transform.forward);
            Assert.False(farmCamera.overrideFov);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }
    }
}
