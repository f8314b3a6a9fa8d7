/*
 * Checks the local storage backend. Cells that are uploaded and synchronized are written to a file
 * in the persistent data folder and read back by a later run, while a file with a wrong header or
 * version is logged and not read. StartGame loads a minimal game into the given folder and then
 * installs a new LocalStorage as Storage.Active, so each call acts as a fresh run over the same
 * files.
 */
using System.IO;
using System.Linq;
using System.Text;
using Player;
using SeldeNix;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    public class StorageTests
    {
        /// <summary>
        /// A 10 fps game with one empty scene; "save" is the persistent data subfolder where the
        /// storage file is expected.
        /// </summary>
        const string Scene = """
            { "frameRate": 10, "folders": { "persistentData": "save" }, "scenes": [ { "name": "Main", "objects": [ { "name": "Main" } ] } ] }
            """;

        static PlayerRun StartGame(string folder)
        {
            PlayerRun run = Game.Load(Scene, 0.1f, folder);
            Storage.Active = new LocalStorage();
            return run;
        }

        [Fact]
        public void UploadedCellsAreSavedToTheStorageFileAndReadBackInTheNextRun()
        {
            string folder = Game.NewFolder();
            string file = Path.Combine(folder, "save", "GaldevelStorage.lsf");
            PlayerRun run = StartGame(folder);
            // Twenty repeats of "intro" make a long, repetitive cell. The later check that
            // "intro,intro" is absent from the raw file shows the cell is not stored as its plain
            // text.
            string progress = "storybook:[" + string.Join(",", Enumerable.Repeat("intro", 20)) + "]";
            Assert.True(Storage.Upload("player_progress", progress));
            // QueueSynchronize only requests the write; the 0.2 s step lets the game carry it out
            // before the file is read.
            Storage.QueueSynchronize();
            run.Step(0.2f);
            byte[] saved = File.ReadAllBytes(file);
            Assert.Equal("LSF\0", Encoding.ASCII.GetString(saved, 0, 4));
            Assert.DoesNotContain("intro,intro", Encoding.UTF8.GetString(saved));

            // A second run over the same folder holds no cells until Synchronize reads the file.
            StartGame(folder);
            Assert.False(Storage.TryGetCellDataString("player_progress", out string _));
            Assert.True(Storage.Synchronize());
            string cell;
            Assert.True(Storage.TryGetCellDataString("player_progress", out cell));
            Assert.Equal(progress, cell);
        }

        [Fact]
        public void AFileWithABadHeaderOrANewerVersionIsReportedAndNotRead()
        {
            string folder = Game.NewFolder();
            string file = Path.Combine(folder, "save", "GaldevelStorage.lsf");
            StartGame(folder);
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("XSF\0").Concat(new byte[8]).ToArray());
            Storage.Synchronize();
            Assert.Contains(Runtime.Log, l => l.Contains("Error: Invalid header ID in local storage file. Found: XSF"));

            StartGame(folder);
            // The eight bytes after the header start with 9, which the log reports as version 9
            // against the expected 0.
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("LSF\0").Concat(new byte[] { 9, 0, 0, 0, 0, 0, 0, 0 }).ToArray());
            Storage.Synchronize();
            Assert.Contains(Runtime.Log, l => l.Contains("Error: Unsupported file version for local storage file. Found: 9 Expected: 0"));
            Assert.False(Storage.TryGetCellData("player_progress", out byte[] _));
        }
    }
}
