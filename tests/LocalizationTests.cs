/*
 * Boots a small menu scene whose loader picks a language from the given system language, then
 * searches the printed output for two localized text meshes and the current language code. The
 * tests differ in the system language and in whether a saved language choice already sits in the
 * player-prefs file under the run's folder.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// The $$ raw string keeps single braces as literal JSON, so only {{language}} is filled
        /// in. Status asks for an ID the English table has, and Missing asks for one it lacks.
        /// </summary>
        static string Scene(string language)
        {
            return $$"""
            {
              "frameRate": 10, "seconds": 0.5, "systemLanguage": "{{language}}", "folders": { "persistentData": "save" },
              "scenes": [ { "name": "Menu", "objects": [
                { "name": "Loader", "components": [ { "type": "LocalizationLoader" } ] },
                { "name": "Status", "components": [ { "type": "RallanorTextMesh" }, { "type": "LocalizedTextMesh", "fields": { "sourceText": "SPLASH_LOADING" } } ] },
                { "name": "Missing", "components": [ { "type": "RallanorTextMesh" }, { "type": "LocalizedTextMesh", "fields": { "sourceText": "NO_SUCH_ID" } } ] } ] } ],
              "print": [ "Status/RallanorTextMesh.text", "Missing/RallanorTextMesh.text", "LocalizationHelper.CurrentLanguage" ]
            }
            """;
        }

        [Fact]
        public void LoaderLoadsTheSystemLanguageAndTextMeshesShowTheTranslation()
        {
            string output = Game.Play(Scene("English"));

            Assert.Contains("Status/RallanorTextMesh.text = Loading...", output);
            // An ID with no translation is shown as the ID inside braces.
            Assert.Contains("Missing/RallanorTextMesh.text = {NO_SUCH_ID}", output);
            Assert.Contains("LocalizationHelper.CurrentLanguage = en", output);
        }

        [Fact]
        public void ALanguageWithoutATableFallsBackToEnglish()
        {
            string folder = Game.NewFolder();
            string output = Game.Play(Scene("German"), folder);

            Assert.Contains("Unable to set localization to language code [de]: localization file not found!", output);
            Assert.Contains("Status/RallanorTextMesh.text = Loading...", output);
            // The fallback is written back as the saved choice: a tab-separated key and value in
            // save/PlayerPrefs.txt under the run's folder.
            Assert.Contains("SetLang\ten", File.ReadAllText(Path.Combine(folder, "save", "PlayerPrefs.txt")));
        }

        [Fact]
        public void TheSavedLanguageChoiceWinsOverTheSystemLanguage()
        {
            string folder = Game.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "save"));
            // The saved code is upper case, yet the current language reads back as en.
            File.WriteAllText(Path.Combine(folder, "save", "PlayerPrefs.txt"), "SetLang\tEN\n");
            string output = Game.Play(Scene("German"), folder);

            // No [de] message means German was never tried.
            Assert.DoesNotContain("[de]", output);
            Assert.Contains("LocalizationHelper.CurrentLanguage = en", output);
        }
    }
}
