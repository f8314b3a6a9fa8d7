using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // The boot splash in scene 0 waits for the expansion files, loads scene buildIndex+1 and leaves once the
    // game is ready. Every run is a fresh app start (Game.Play): Splash and the downloader keep their state in statics.
    public class SplashTests
    {
        // The expansion-file downloader of scene 0 with its status text, progress bar and windows; the update window's
        // "Update" button sits at the screen centre, 3 units in front of a camera at the origin.
        internal const string Downloader = """
            { "name": "Downloader", "components": [ { "type": "ExpansionFilesDownloader", "fields": { "statusText": { "ref": "Downloader/Status" },
                "progressBar": { "ref": "Downloader/Progress" }, "updateWindow": { "ref": "Downloader/Update" }, "cellularWindow": { "ref": "Downloader/Cellular" } } } ] },
            { "name": "Status", "parent": "Downloader", "components": [ { "type": "RallanorTextMesh" } ] },
            { "name": "Progress", "parent": "Downloader", "components": [ { "type": "ProgressBar", "fields": { "progressWindow": { "ref": "Downloader/Progress/Window" },
                "progressBar": { "ref": "Downloader/Progress/Window/Bar" }, "progressText": { "ref": "Downloader/Progress/Window/Text" } } } ] },
            { "name": "Window", "parent": "Downloader/Progress", "active": false, "components": [ { "type": "GUIWindow" } ] },
            { "name": "Bar", "parent": "Downloader/Progress/Window" },
            { "name": "Text", "parent": "Downloader/Progress/Window", "components": [ { "type": "RallanorTextMesh" } ] },
            { "name": "Update", "parent": "Downloader", "active": false, "position": [0, 0, 3], "components": [ { "type": "GUIWindow" } ] },
            { "name": "Button", "parent": "Downloader/Update", "components": [ { "type": "BoxCollider", "fields": { "size": [4, 2, 0.1] } },
                { "type": "Button", "fields": { "noNormalState": true, "eventMessage": "OnUpdatePress", "eventReceivers": [ { "ref": "Downloader" } ] } } ] },
            { "name": "Cellular", "parent": "Downloader", "active": false, "components": [ { "type": "GUIWindow" } ] }
            """;

        // Scene 0: the splash camera (taps reach its full-screen collider), a logo shown 1 s and a title shown lastImageTime,
        // hidden status/version texts, the install error popup, and the downloader.
        internal static string SplashScene(float lastImageTime, string splashFields = "")
        {
            // Splash takes its fade times, music and popup from these fields. splashFields goes in
            // first, so callers can add references such as the quality lookup.
            return $$"""
            { "name": "Splash", "objects": [
              { "name": "Localization", "components": [ { "type": "LocalizationLoader" } ] },
              { "name": "Splash GUI", "components": [ { "type": "StorytimeGUIController" } ] },
              { "name": "Splash", "components": [ { "type": "Camera" }, { "type": "AudioSource" }, { "type": "CameraTapControl" },
                  { "type": "BoxCollider", "fields": { "center": [0, 0, 5], "size": [20, 20, 1] } },
                  { "type": "Splash", "fields": { {{splashFields}} "fadeInTime": 0.5, "fadeOutTime": 0.5, "visibleTime": {{lastImageTime}},
                    "fadeInCurve": [[0, 0], [1, 1]], "fadeOutCurve": [[0, 0], [1, 1]], "backgroundMusic": { "asset": "music" },
                    "installErrorPopup": { "ref": "Splash/InstallError" }, "statusText": { "ref": "Splash/Status" }, "versionText": { "ref": "Splash/Version" } } } ] },
              { "name": "1_Logo", "parent": "Splash", "position": [0, 0, 6], "components": [
                  { "type": "MeshRenderer", "fields": { "sharedMaterial": { "asset": "logo" } } }, { "type": "SplashCustomTime", "fields": { "visibleTime": 1 } } ] },
              { "name": "2_Title", "parent": "Splash", "position": [0, 0, 6], "components": [ { "type": "MeshRenderer", "fields": { "sharedMaterial": { "asset": "title" } } } ] },
              { "name": "Status", "parent": "Splash", "active": false, "components": [ { "type": "RallanorTextMesh" } ] },
              { "name": "Version", "parent": "Splash", "active": false, "components": [ { "type": "RallanorTextMesh" } ] },
              { "name": "InstallError", "parent": "Splash", "active": false, "components": [ { "type": "GUIWindow" } ] },
              {{Downloader}}
            ] }
            """;
        }

        /// <summary>
        /// These are the music clip and the logo and title materials that SplashScene refers to.
        /// Any build using SplashScene needs them among its assets.
        /// </summary>
        internal const string SplashAssets = """
            { "type": "AudioClip", "name": "music", "fields": { "length": 60 } }, { "type": "Material", "name": "logo" }, { "type": "Material", "name": "title" }
            """;

        // A persistent data folder holding the expansion file that Google Play installed with the app.
        internal static string FolderWithExpansionFile()
        {
            // The file goes into save/ because every build maps persistentData there. Its name
            // follows the main.<version>.<package>.obb pattern of Play expansion files.
            string folder = Game.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "save"));
            File.WriteAllText(Path.Combine(folder, "save", "main.1.com.example.storytime.obb"), "");
            return folder;
        }

        static bool HasObject(string output, string path)
        {
            // The run output lists each live object as "<path> active=...". Requiring " active="
            // right after the path keeps "Splash" from matching "Splash/Status" and similar child
            // paths.
            return output.Split('\n').Any(l => l.StartsWith(path + " active="));
        }

        // Scene 1 as in the example game.json: the managers spawn the bee, which makes the game ready; its scene manager
        // loads the required group "Farm" (scene 2).
        const string GameScenes = """
            { "name": "Game", "objects": [
              { "name": "Main Camera", "tag": "MainCamera", "position": [0, 5, -10], "components": [ { "type": "Camera" }, { "type": "FarmCamera" } ] },
              { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
              { "name": "Scenes", "components": [ { "type": "RuntimeSceneManager", "fields": { "requiredGroups": [ "Farm" ] } } ] },
              { "name": "Managers", "components": [
                  { "type": "GlobalFarmManagers", "fields": { "playerManager": { "ref": "Managers" }, "farmCamera": { "ref": "Main Camera" }, "actionAreaDB": { "asset": "areas" } } },
                  { "type": "PlayerManager", "fields": { "PlayerPrefab": { "prefab": "Player" }, "StartingArea": { "ref": "Intro" }, "FarmCamera": { "ref": "Main Camera" } } },
                  { "type": "ToySpawnManager", "fields": { "ToyTypes": [ { "type": "bee", "toyPrefab": { "prefab": "Bee" }, "spawnLocation": { "ref": "Spawn" } } ] } } ] },
              { "name": "Spawn", "position": [0, 0, 2] },
              { "name": "Intro", "components": [
                  { "type": "StoryActionArea", "fields": { "areaID": { "key": "intro", "storyBook": "storybook", "id": "intro" }, "storyStages": [ {} ],
                    "cameraPoint": { "ref": "Intro/CameraPoint" }, "cameraTarget": { "ref": "Intro/CameraTarget" } } } ] },
              { "name": "CameraPoint", "parent": "Intro", "position": [0, 4, -8] },
              { "name": "CameraTarget", "parent": "Intro", "position": [0, 1, 0] },
              { "name": "StoryActions", "parent": "Intro" },
              { "name": "Stage0", "parent": "Intro/StoryActions" } ] },
            { "name": "Farm", "objects": [ { "name": "Farm" } ] }
            """;

        /// <summary>
        /// Both taps land at the same screen point, on the splash camera's full-screen collider.
        /// </summary>
        [Fact]
        public void WithTheExpansionFileTheSplashLoadsTheNextSceneTapsSkipAndItLeavesWhenTheGameIsReady()
        {
            // The title alone would show 10 s; two taps skip its second half, so the splash is gone within 9 s.
            string build = $$"""
            {
              "frameRate": 30, "seconds": 9, "folders": { "persistentData": "save" },
              "assets": [ {{SplashAssets}},
                { "type": "ActionAreaDatabase", "name": "areas", "fields": { "actionAreas": [ { "areaID": "intro", "storyBook": "storybook" } ],
                    "productGroups": [ { "productID": "free-stories", "free": true, "areaIDs": [ "intro" ] } ] } } ],
              "prefabs": [
                { "objects": [ { "name": "Bee" } ] },
                { "objects": [ { "name": "Player", "tag": "Player", "components": [ { "type": "NavMeshAgent" }, { "type": "PlayerStateMachine" }, { "type": "TapLayer" },
                    { "type": "Animator" }, { "type": "PlayerAnimationControl" }, { "type": "PlayerAvatar" }, { "type": "FarmPlayer" } ] } ] } ],
              "scenes": [ {{SplashScene(10)}}, {{GameScenes}} ],
              "input": [
                { "time": 2, "mouse": "down", "x": 512, "y": 384 }, { "time": 2.1, "mouse": "up", "x": 512, "y": 384 },
                { "time": 3, "mouse": "down", "x": 512, "y": 384 }, { "time": 3.1, "mouse": "up", "x": 512, "y": 384 } ],
              "print": [ "Splash.IsActive", "GlobalFarmManagers.IsGameReady" ]
            }
            """;

            // The expansion file is already present, so no download starts and scene 1 loads
            // behind the splash.
            string output = Game.Play(build, FolderWithExpansionFile());

            Assert.Contains("Runtime scene manager finished with initial loading.", output);
            // Managers comes from scene 1. Farm can only come from the required group that
            // RuntimeSceneManager loads afterwards.
            Assert.True(HasObject(output, "Managers") && HasObject(output, "Farm"), output);
            Assert.Contains("GlobalFarmManagers.IsGameReady = True", output);
            Assert.False(HasObject(output, "Splash"), output);
            Assert.Contains("Splash.IsActive = False", output);
        }

        [Fact]
        public void WithoutTheExpansionFileTheRefusedDownloadShowsTheInstallErrorAndOnlyThenEscapeQuits()
        {
            // Escape at 0.5 s comes before any error and must not quit. The tap at 1 s falls on
            // the splash. Only the Escape at 6 s, with the install error open, ends the run.
            string build = $$"""
            {
              "frameRate": 30, "seconds": 10, "folders": { "persistentData": "save" },
              "assets": [ {{SplashAssets}} ],
              "scenes": [ {{SplashScene(2)}}, { "name": "Game", "objects": [ { "name": "Managers" } ] } ],
              "input": [
                { "time": 0.5, "key": "Escape", "down": true }, { "time": 0.6, "key": "Escape", "down": false },
                { "time": 1, "mouse": "down", "x": 512, "y": 384 }, { "time": 1.1, "mouse": "up", "x": 512, "y": 384 },
                { "time": 6, "key": "Escape", "down": true } ],
              "print": [ "Splash/InstallError/GUIWindow.isOpen", "Splash.IsActive", "Time.time" ]
            }
            """;

            // No folder is passed, so there is no expansion file and the downloader asks the
            // licence server.
            string output = Game.Play(build);

            Assert.Contains("AndroidOBB: the licence server refused the download", output);
            Assert.Contains("Splash/InstallError/GUIWindow.isOpen = True", output);
            // After the refused download, scene 1 never loads.
            Assert.False(HasObject(output, "Managers"), output);
            Assert.Contains("Splash.IsActive = True", output);
            // Time stops at about 6 s instead of the 10 s limit. This shows the second Escape quit
            // the app and the first did not.
            Assert.Matches(@"Time\.time = 6\.0\d*\s", output);
        }
    }
}
