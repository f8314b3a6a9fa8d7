/*
 * Checks how the Precacher scene reacts to the version files on the download server. If the app is
 * up to date, it caches only the bundles it needs for the listed assets version and then loads
 * Menu. If a newer app is listed, it shows a countdown, opens the store page and never reaches
 * Menu. In offline mode, or when the server sends no answer, it plays without the check. Scene
 * builds the two-scene game, Server writes a fresh server folder, and each test loads the game
 * against one of them.
 */
using System.IO;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The Precacher scene asks PatchManager for the app and asset versions on the download server (the build's
    // "server" folder stands in for http://release.storyapp.example/), caches the needed bundles and moves on.
    public class PatchTests
    {
        /// <summary>
        /// This is the base URL that cached bundles are checked under. Bundle URLs add the assets
        /// version folder, as in 3/Shared-Android.unity3d.
        /// </summary>
        const string Url = "http://release.storyapp.example/storytime/";
        /// <summary>
        /// Hash128.Parse reads these 32-hex-digit hashes. Ocean is listed with ForestHash too, so
        /// its absence from the cache cannot come from asking under a different hash.
        /// </summary>
        const string SharedHash = "0123456789abcdef0123456789abcdef", ForestHash = "fedcba9876543210fedcba9876543210";

        static string Scene(bool offline = false)
        {
            // The offline flag is written as a JSON boolean. The server folder named here is the
            // one Server fills inside the folder handed to Game.Load.
            return $$"""
            {
              "frameRate": 30, "offline": {{(offline ? "true" : "false")}}, "folders": { "persistentData": "save", "server": "server" },
              "scenes": [
                { "name": "Precache", "objects": [
                  { "name": "Status", "components": [ { "type": "TextMesh" } ] },
                  { "name": "SubStatus", "components": [ { "type": "TextMesh" } ] },
                  { "name": "Precacher", "components": [ { "type": "Precacher", "fields": { "nextScene": "Menu", "neededBundles": [ "Shared", "Forest" ],
                      "statusText": { "ref": "Status" }, "subStatusText": { "ref": "SubStatus" } } } ] } ] },
                { "name": "Menu", "objects": [ { "name": "Menu" } ] } ]
            }
            """;
        }

        // The server: app.version lists this app (45) with assets version 3, and whatever newer app is given.
        static string Server(string newerApp = "")
        {
            // Each call creates a new folder, so no two runs share server files or saves.
            string folder = Game.NewFolder();
            string root = Path.Combine(folder, "server", "release.storyapp.example", "storytime");
            Directory.CreateDirectory(Path.Combine(root, "3"));
            // The player matches the android 45 line and so reads assets version 3 from folder 3.
            // An extra line such as android 46 4 makes it out of date.
            File.WriteAllText(Path.Combine(root, "app.version"), "AppVersion\nios 45 7\nandroid 44 2\nandroid 45 3\n" + newerApp);
            // Each bundle line gives a file name, its hash and a number.
            File.WriteAllText(Path.Combine(root, "3", "assets.version"),
                $"AssetsVersion\nShared-Android.unity3d {SharedHash} 11\nForest-Android.unity3d {ForestHash} 22\nOcean-Android.unity3d {ForestHash} 33\n");
            // Each bundle file holds only its own name as content.
            foreach (string bundle in new[] { "Shared", "Forest", "Ocean" })
                File.WriteAllText(Path.Combine(root, "3", bundle + "-Android.unity3d"), bundle);
            return folder;
        }

        [Fact]
        public void AnUpToDateAppCachesTheNeededBundlesOfItsAssetsVersionAndLoadsTheNextScene()
        {
            // One second of play covers the version check, the caching and the change to Menu.
            Game.Load(Scene(), 1f, Server());

            Assert.Contains(Runtime.Log, l => l.Contains("[PatchManager] assets.version downloaded and parsed!"));
            Assert.True(PatchManager.Instance.UpToDate && PatchManager.Instance.CanPlay);
            Assert.True(Caching.IsVersionCached(Url + "3/Shared-Android.unity3d", Hash128.Parse(SharedHash)));
            Assert.True(Caching.IsVersionCached(Url + "3/Forest-Android.unity3d", Hash128.Parse(ForestHash)));
            // Ocean is on the server and in assets.version but is not among neededBundles, so it
            // is not cached.
            Assert.False(Caching.IsVersionCached(Url + "3/Ocean-Android.unity3d", Hash128.Parse(ForestHash)));
            Assert.NotNull(Build.FindInScenes("Menu"));
            Assert.Null(Build.FindInScenes("Precacher"));
        }

        [Fact]
        public void ANewerAppOnTheServerSendsTheUserToTheStoreWhileOfflineThePlayerPlaysWithoutChecking()
        {
            // By 5 s the newer android 46 has been found and the countdown text is shown.
            PlayerRun run = Game.Load(Scene(), 5f, Server("android 46 4\n"));
            Assert.Equal("The application is not up to date.\nRedirecting to update in 10 seconds...", Build.FindInScenes("Status").GetComponent<TextMesh>().text);
            // Six more seconds run past the ten-second countdown, so the store URL is opened
            // instead of Menu.
            run.Step(6f);
            Assert.Contains(Runtime.Log, l => l.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=com.example.storytime"));
            Assert.Null(Build.FindInScenes("Menu"));

            // With offline set, the log reports offline mode and Menu loads within a second.
            Game.Load(Scene(offline: true), 1f, Server());
            Assert.True(PatchManager.Instance.IsPlayingOffline);
            Assert.Contains(Runtime.Log, l => l.Contains("Playing in offline mode."));
            Assert.NotNull(Build.FindInScenes("Menu"));

            // Online, but the download server answers nothing: the game plays offline all the same.
            Game.Load(Scene(), 1f, Game.NewFolder());
            Assert.True(PatchManager.Instance.IsPlayingOffline);
            Assert.NotNull(Build.FindInScenes("Menu"));
        }
    }
}
