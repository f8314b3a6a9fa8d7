/*
 * Drives the story-narration actions through the shared media game scene in Swedish. A step loop
 * records each temporary audio source as it appears. The tests then check the words laid under the
 * sentence object, the order and sound group of the clips, the title card's text and icons, and
 * that the story area finishes. Start switches the language before any step runs, and Dispose puts
 * the previous language back after each test because localization state is shared by the whole
 * process.
 */
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit builds a fresh instance for each test and disposes it afterwards, so the field below
    /// holds the language that was current before that one test.
    /// </summary>
    public class NarrationTests : System.IDisposable
    {
        readonly string language = Localization.CurrentLanguageCode;

        // The language picked here stays for the tests run after these ones in this process.
        public void Dispose()
        {
            // When no language was set before the test, the database is cleared rather than
            // switched to a code.
            if (language != null)
                LocalizationHelper.SetLanguage(language);
            else
                Localization.SetDB(null);
        }

        /// <summary>
        /// Every distinct character gets one glyph, keyed by its character code, with the same 5 by
        /// 10 size and 6-unit advance. The set passed below covers every letter of "Bee sees the
        /// red ship!" and "The ship".
        /// </summary>
        static string Glyphs(string chars)
        {
            return string.Join(", ", chars.Distinct().Select(c => $$"""{ "charID": {{(int)c}}, "width": 5, "height": 10, "advance": 6 }"""));
        }

        // The bee's story area with the story text and title GUI; its stage runs the given actions of Stage0:
        // SetColour sets story parameter 1, Narrate says a sentence with the narrator's clips, Title shows the title card.
        // Also used by the sound tests, with their own objects.
        internal static string Scene(string stage, string extra = "", string objects = "", string area = "", string assets = "", string gui = "")
        {
            // The sv table fills STORY_SHIP's {1} through COLOUR_RED. Narrate's beeName clip is
            // keyed to the current character bee, and blueWord is keyed to parameter one being
            // blue. The Word prefab carries the text mesh, hitbox and the three colours used for
            // highlighting.
            return MediaGame.Build(stage, objects +
            """
            { "name": "SetColour", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "SetTextParamStoryAction", "fields": {
                "parameterIndex": 0, "strings": [ "COLOUR_RED" ] } } ] },
            { "name": "Narrate", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "DisplayTextStoryAction", "fields": {
                "textID": "STORY_SHIP", "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" } ], "keywordIndex": 3,
                "HighlightTimes": [ 0.2, 0.2, 0.2, 0.2, 0.2 ],
                "narrativeVoice": [ { "asset": "voice1" }, { "asset": "voice2" } ], "timeBetweenClips": [ 0, 0.3 ],
                "parameterClips": [ { "paramType": "CurrentCharacter", "typeString": "bee", "insertAtIndex": 0, "audioClip": { "asset": "beeName" } },
                                    { "paramType": "ParamOne", "typeString": "blue", "insertAtIndex": 0, "audioClip": { "asset": "blueWord" } } ] } } ] },
            { "name": "Title", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "DisplayTitleStoryAction", "fields": {
                "textID": "STORY_TITLE", "letterIcons": [ "s", "h" ], "titleDisplayTime": 2, "iconRevealDelay": 0.5, "timeBetweenIcons": 0.3 } } ] },
            { "name": "Story Text", "parent": "GUI", "position": [0, -300, 0], "components": [ { "type": "StoryTextController", "fields": {
                "textPrefab": { "prefab": "Word" }, "sentenceParent": { "ref": "GUI/Story Text/Sentence" }, "separators": [ " " ], "wordSeparation": 10 } } ] },
            { "name": "Sentence", "parent": "GUI/Story Text", "components": [ { "type": "EmptyGUIObject" } ] },
            { "name": "Story Title", "parent": "GUI", "position": [0, 200, 0], "components": [ { "type": "StoryTitleController", "fields": {
                "textPrefab": { "prefab": "Word" }, "titleParent": { "ref": "GUI/Story Title/Title" }, "iconPrefab": { "prefab": "Icon" }, "iconWidth": 100 } } ] },
            { "name": "Title", "parent": "GUI/Story Title", "components": [ { "type": "EmptyGUIObject" } ] },
            { "name": "Letters", "components": [ { "type": "GetSprite", "fields": { "letters": [
                { "ID": "S", "spriteFull": { "asset": "S-full" } }, { "ID": "H", "spriteFull": { "asset": "H-full" } } ] } } ] },
            """,
            assets + $$"""
            { "type": "TextAsset", "name": "sv", "resource": "Localization/localization-sv",
              "text": "sv|Svenska\nSTORY_SHIP|{0} sees the {1} ship!\nCOLOUR_RED|red\nSTORY_TITLE|The ship" },
            { "type": "AudioClip", "name": "beeName", "fields": { "m_Length": 0.4 } },
            { "type": "AudioClip", "name": "blueWord", "fields": { "m_Length": 0.4 } },
            { "type": "AudioClip", "name": "voice1", "fields": { "m_Length": 0.5 } },
            { "type": "AudioClip", "name": "voice2", "fields": { "m_Length": 0.5 } },
            { "type": "Sprite", "name": "S-full" }, { "type": "Sprite", "name": "H-full" },
            { "type": "Texture2D", "name": "page0" },
            { "type": "Material", "name": "sdf" },
            { "type": "RallanorFont", "name": "latin", "fields": { "letters": [ {{Glyphs("TBeesthrdip! ")}} ], "sourceTextureWidth": 100,
              "sourceTextureHeight": 100, "fontSize": 10, "lineHeight": 10, "pageCount": 1, "material": { "asset": "sdf" }, "pages": [ { "asset": "page0" } ] } },
            """,
            """
            { "objects": [ { "name": "Word", "components": [ { "type": "RallanorTextMesh", "fields": { "font": { "asset": "latin" }, "fontSize": 40 } },
                { "type": "BoxCollider" }, { "type": "TextMeshModifier", "fields": { "textMesh": { "ref": "Word" }, "hitbox": { "ref": "Word" },
                  "originalColor": [1, 1, 1, 1], "targetColor": [1, 1, 0, 1], "highlightColor": [1, 0, 0, 1] } } ] } ] },
            { "objects": [ { "name": "Icon", "components": [ { "type": "SpriteRenderer" }, { "type": "EmptyGUIObject" } ] } ] },
            """, gui, area, extra);
        }

        // The clips started while the game runs, in order, with their sound group.
        static List<string> Run(PlayerRun run, float seconds, Dictionary<GameObject, string> started = null)
        {
            // The dictionary is kept across calls so a source already recorded is not listed
            // twice. The loop steps at 1/30 s, the scene's frame rate, and scans the scene after
            // every step.
            started = started ?? new Dictionary<GameObject, string>();
            for (float t = 0; t < seconds; t += 1f / 30)
            {
                run.Step(1f / 30);
                foreach (GameObject go in Runtime.SceneObjects().Where(go => go.name.StartsWith("TemporaryAudioSource(") && !started.ContainsKey(go)))
                    started.Add(go, go.name.Substring(21).TrimEnd(')') + " " + go.GetComponent<SoundGroup>().groupName);
            }
            return started.Values.ToList();
        }

        static PlayerRun Start(string scene)
        {
            PlayerRun run = Game.Load(scene, 0f);
            // The language is switched to sv before the first step, so the story actions look
            // their IDs up in the sv table.
            LocalizationHelper.SetLanguage("sv");
            return run;
        }

        [Fact]
        public void TheSentenceIsShownWordByWordWithItsParametersAndTheNarratorClipsPlayInTheNarratorGroup()
        {
            PlayerRun run = Start(Scene(""" "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" }, { "ref": "Intro/StoryActions/Stage0/Narrate" } ]"""));
            // 2.5 seconds is more than the 0.4 s name clip, the two 0.5 s voice clips and the 0.3
            // s pause together.
            List<string> heard = Run(run, 2.5f);

            Transform sentence = Build.FindInScenes("GUI/Story Text/Sentence").transform;
            Assert.True(sentence.gameObject.activeSelf);
            var words = Enumerable.Range(0, sentence.childCount).Select(i => sentence.GetChild(i).GetComponent<RallanorTextMesh>()).ToList();
            // {0} becomes the bee's name and {1} the translated COLOUR_RED, and the exclamation
            // mark comes out as a word of its own.
            Assert.Equal(new[] { "Bee", "sees", "the", "red", "ship", "!" }, words.Select(w => w.text));
            Assert.True(words[0].transform.localPosition.x < words[1].transform.localPosition.x);
            // beeName comes first because of insertAtIndex 0. blueWord never plays because
            // parameter one holds red, not blue.
            Assert.Equal(new[] { "beeName narrator", "voice1 narrator", "voice2 narrator" }, heard);
            // keywordIndex 3 picks the fourth word, red, for the highlight colour; the other words
            // keep the white original colour.
            Assert.Equal(Color.red, words[3].textColor);
            Assert.Equal(Color.white, words[4].textColor);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }

        [Fact]
        public void TheCharactersNameClipIsSaidWhereItIsPutEvenWhenPausesAreSetForOnlySomeClips()
        {
            // Greet has three voice clips but only one timeBetweenClips entry, and it puts the
            // name clip at index 2.
            PlayerRun run = Start(Scene(""" "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" }, { "ref": "Intro/StoryActions/Stage0/Greet" } ]""",
                objects: """
                { "name": "Greet", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "DisplayTextStoryAction", "fields": {
                    "textID": "STORY_SHIP", "waitForActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" } ], "HighlightTimes": [ 0.2, 0.2, 0.2, 0.2, 0.2 ],
                    "narrativeVoice": [ { "asset": "voice1" }, { "asset": "voice2" }, { "asset": "voice3" } ], "timeBetweenClips": [ 0 ],
                    "parameterClips": [ { "paramType": "CurrentCharacter", "typeString": "bee", "insertAtIndex": 2, "audioClip": { "asset": "beeName" } } ] } } ] },
                """,
                assets: """{ "type": "AudioClip", "name": "voice3", "fields": { "m_Length": 0.5 } },"""));
            List<string> heard = Run(run, 2.5f);

            Transform sentence = Build.FindInScenes("GUI/Story Text/Sentence").transform;
            Assert.Equal(new[] { "Bee", "sees", "the", "red", "ship", "!" }, Enumerable.Range(0, sentence.childCount).Select(i => sentence.GetChild(i).GetComponent<RallanorTextMesh>().text));
            // Index 2 of the clip list makes the name clip play third, between voice2 and voice3.
            Assert.Equal(new[] { "voice1 narrator", "voice2 narrator", "beeName narrator", "voice3 narrator" }, heard);
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }

        [Fact]
        public void TheTitleCardShowsTheTitleThenItsLetterIconsOneByOneAndIsRemovedAfterItsTime()
        {
            PlayerRun run = Start(Scene(""" "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Title" } ]"""));
            // 0.7 s is past the 0.5 s icon reveal delay but before another 0.3 s between icons has
            // gone by, so only the first icon is showing.
            run.Step(0.7f);
            Transform title = Build.FindInScenes("GUI/Story Title/Title").transform;
            // The icons are created under the Story Title controller, beside Title, not under
            // Title itself.
            Transform controller = title.parent;
            Assert.True(title.gameObject.activeSelf);
            Assert.Equal("The ship", title.GetChild(0).GetComponent<RallanorTextMesh>().text);
            var icons = Enumerable.Range(0, controller.childCount).Select(i => controller.GetChild(i)).Where(t => t.name == "Icon(Clone)").ToList();
            // The lower-case letters s and h find the GetSprite entries S and H.
            Assert.Equal(new[] { "S-full", "H-full" }, icons.Select(i => i.GetComponent<SpriteRenderer>().sprite.name));
            Assert.Equal(new[] { true, false }, icons.Select(i => i.gameObject.activeSelf));

            // At 1.1 s the 0.3 s gap after the first icon has passed.
            run.Step(0.4f);
            Assert.True(icons[1].gameObject.activeSelf);

            // At 2.6 s the 2 s display time is over, so the title words and every icon clone are
            // gone.
            run.Step(1.5f);
            Assert.Equal(0, title.childCount);
            Assert.DoesNotContain(controller.Cast<Transform>(), t => t.name == "Icon(Clone)");
            Assert.True(Build.FindInScenes("Intro").GetComponent<StoryActionArea>().AreaDone);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
        }

        [Fact]
        public void TappingAWordStopsTheNarratorAndSaysTheSentenceAgain()
        {
            PlayerRun run = Start(Scene(""" "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" }, { "ref": "Intro/StoryActions/Stage0/Narrate" } ]""",
                """ "input": [ { "time": 0.6, "mouse": "down", "x": 387, "y": 117 }, { "time": 0.65, "mouse": "up", "x": 387, "y": 117 } ], """));
            var started = new Dictionary<GameObject, string>();
            // By 0.6 s, voice1, which follows the 0.4 s name clip, has started.
            Run(run, 0.6f, started);
            GameObject voice1 = GameObject.Find("TemporaryAudioSource(voice1)");
            // The found object is kept so that, once it is destroyed, it compares equal to null
            // under UnityEngine's object equality.
            Assert.True(voice1 != null);
            List<string> heard = Run(run, 0.1f, started);

            // The tap ends voice1 early, and the narration restarts from the name clip, which is
            // recorded as a new source.
            Assert.Equal(new[] { "beeName narrator", "voice1 narrator", "beeName narrator" }, heard);
            Assert.True(voice1 == null);
            Assert.DoesNotContain(Runtime.Log, l => l.Contains("Exception"));
            run.Step(3f); // the narrator finishes: the sound groups are back to normal for the tests after this one
        }
    }
}
