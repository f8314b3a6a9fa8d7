/*
 * Runs a boot scene holding the expansion-file downloader objects from SplashTests.Downloader
 * through Game.Play, and checks the values the player prints for the downloader's status text,
 * windows, AndroidOBB.State and static flags. With no input, the run ends waiting at the update
 * prompt. With a tap, it tries to start the download, and the start result needs a licence check,
 * so the attempt fails and every window closes.
 */
using Xunit;

namespace Tests
{
    // The Android expansion-file (OBB) downloader of scene 0. Its state is static, so each run is a fresh app start.
    public class ExpansionFilesTests
    {
        /// <summary>
        /// Named Build, this method hides Player.Build inside this class and returns build JSON.
        /// Each print entry is written by the player as "path = value".
        /// </summary>
        static string Build(string input)
        {
            return $$"""
            {
              "frameRate": 30, "seconds": 3,
              "scenes": [ { "name": "Boot", "objects": [
                { "name": "Localization", "components": [ { "type": "LocalizationLoader" } ] },
                { "name": "GUI", "components": [ { "type": "StorytimeGUIController" } ] },
                { "name": "GUI Camera", "components": [ { "type": "Camera" }, { "type": "CameraTapControl" } ] },
                {{SplashTests.Downloader}} ] } ],
              "input": [ {{input}} ],
              "print": [ "Downloader/Status/RallanorTextMesh.text", "Downloader/Status/RallanorTextMesh.enabled", "Downloader/Update/GUIWindow.isOpen",
                "Downloader/Progress/Window/GUIWindow.isOpen", "AndroidOBB.State",
                "ExpansionFilesDownloader.Downloading", "ExpansionFilesDownloader.FailedDownload", "ExpansionFilesDownloader.Ready" ]
            }
            """;
        }

        [Fact]
        public void WithoutTheFileItAsksBeforeDownloadingAndTheLicenceServerRefusesTheDownload()
        {
            // No input: nothing answers the update prompt during the 3 s run.
            string waiting = Game.Play(Build(""));

            Assert.Contains("Downloader/Status/RallanorTextMesh.text = Looking for updates...", waiting);
            Assert.Contains("Downloader/Update/GUIWindow.isOpen = True", waiting);
            Assert.Contains("AndroidOBB.State = Idle", waiting);
            Assert.Contains("ExpansionFilesDownloader.Downloading = True", waiting);

            // The tap at 1.0–1.1 s falls on the screen centre (512, 384), which answers the prompt
            // and starts the download attempt.
            string refused = Game.Play(Build("""
                { "time": 1, "mouse": "down", "x": 512, "y": 384 }, { "time": 1.1, "mouse": "up", "x": 512, "y": 384 }
                """));

            Assert.Contains("Downloading application expansion files. Start result: LVLCheckRequired", refused);
            Assert.Contains("AndroidOBB.State = FailedUnlicensed", refused);
            Assert.Contains("Downloader/Update/GUIWindow.isOpen = False", refused);
            // Carriage returns are removed so that the empty status text, followed by a line end,
            // matches on either line-ending style.
            Assert.Contains("Downloader/Status/RallanorTextMesh.text = \n", refused.Replace("\r", ""));
            Assert.Contains("Downloader/Status/RallanorTextMesh.enabled = False", refused);
            Assert.Contains("Downloader/Progress/Window/GUIWindow.isOpen = False", refused);
            Assert.Contains("ExpansionFilesDownloader.Downloading = False", refused);
            Assert.Contains("ExpansionFilesDownloader.FailedDownload = True", refused);
            Assert.Contains("ExpansionFilesDownloader.Ready = False", refused);
        }
    }
}
