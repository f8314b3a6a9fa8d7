/*
 * Runs the ProductActivate scene on different host platforms. On the default Android host it goes
 * straight on to the Game scene. On Windows and macOS, with no licence file, it stays on the disc
 * scanning page even after an NFC read. The desktop test changes Runtime.Platform for each run and
 * puts Android back in a finally block.
 */
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    // The desktop product activation scene. On Windows and macOS it needs the licence file; other platforms pass.
    public class ProductActivateTests
    {
        /// <summary>
        /// nextSceneIndex 1 is the Game scene. The NFC event at 1 s offers LETTER_B, which the
        /// desktop runs must not accept as a key.
        /// </summary>
        const string Scene = """
            {
              "frameRate": 30,
              "scenes": [
                { "name": "Activate", "objects": [
                  { "name": "Activation", "components": [ { "type": "ProductActivate", "fields": { "nextSceneIndex": 1,
                      "connectReaderPage": { "ref": "Activation/ConnectReader" }, "scanDiscPage": { "ref": "Activation/ScanDisc" }, "successPage": { "ref": "Activation/Success" } } } ] },
                  { "name": "ConnectReader", "parent": "Activation", "active": false },
                  { "name": "ScanDisc", "parent": "Activation", "active": false },
                  { "name": "Success", "parent": "Activation", "active": false } ] },
                { "name": "Game", "objects": [ { "name": "Game" } ] } ],
              "input": [ { "time": 1, "nfc": "LETTER_B" } ]
            }
            """;

        [Fact]
        public void OnTheAndroidHostTheGameNeedsNoActivationAndTheNextSceneLoads()
        {
            // On Android, 0.2 s is enough to reach Game, before the NFC event at 1 s.
            Game.Load(Scene, 0.2f);

            Assert.NotNull(Build.FindInScenes("Game"));
            Assert.Null(Build.FindInScenes("Activation"));
        }

        [Fact]
        public void OnWindowsAndMacWithoutALicenceFileNothingActivatesAndAWrongLetterIsNoKey()
        {
            foreach (RuntimePlatform desktop in new[] { RuntimePlatform.WindowsPlayer, RuntimePlatform.OSXPlayer })
            {
                // Runtime.Platform is shared state, so the finally block restores Android for
                // later tests even when an assertion throws.
                Runtime.Platform = desktop;
                try
                {
                    // Six seconds of play run well past the NFC read at 1 s.
                    Game.Load(Scene, 6f);

                    Assert.Null(Build.FindInScenes("Game"));
                    Assert.True(Build.FindInScenes("Activation/ScanDisc").activeSelf);
                    Assert.False(Build.FindInScenes("Activation/Success").activeSelf);
                }
                finally
                {
                    Runtime.Platform = RuntimePlatform.Android;
                }
            }
        }
    }
}
