/*
 * Checks how story areas drive background sounds: entering an area swaps ambience and music, a
 * narrator line ducks the other sound groups, and group volumes return to normal afterwards. Each
 * scene is JSON text built by filling NarrationTests.Scene with sound objects, story actions and
 * clip assets, then run through Game.Play. The assertions search its printed "path = value" lines.
 * Source writes each looping audio object, Scene assembles the setup for the first test, and the
 * second test builds its own scene that also leaves the area.
 */
using Xunit;

namespace Tests
{
    public class SoundTests
    {
        /// <summary>
        /// Returns one JSON object under "Sounds" with a looping AudioSource on the "loop" clip and
        /// a SoundGroup, ending in a comma so several calls can be chained inside the object list.
        /// volume is spliced in unquoted, so it must already be a JSON number such as "0.5".
        /// playOnAwake is written as lowercase true or false.
        /// </summary>
        static string Source(string name, string group, string volume, bool playOnAwake)
        {
            return $$"""
            { "name": "{{name}}", "parent": "Sounds", "components": [ { "type": "AudioSource", "fields": { "clip": { "asset": "loop" }, "loop": true,
                "volume": {{volume}}, "playOnAwake": {{(playOnAwake ? "true" : "false")}} } }, { "type": "SoundGroup", "fields": { "groupName": "{{group}}" } } ] },
            """;
        }

        // Rain plays when the game starts. The story area sets its own ambience (birds) and music, turns the ambience
        // down to half, rings a chime and has the narrator say a sentence (the narrator group has the priority in
        // Settings/SoundGroups).
        static string Scene(string seconds)
        {
            // Only Rain has playOnAwake set, so Birds and Tune can only be heard once the area's
            // activeAmbience and activeMusic lists start them. seconds is written unquoted into
            // the run settings: "0.75" stops the run mid-sentence and "2.5" stops it after the
            // narration. The print list names the values the assertions read back.
            return NarrationTests.Scene(
                """
                "stageActions": [ { "ref": "Intro/StoryActions/Stage0/Quieter" }, { "ref": "Intro/StoryActions/Stage0/Chime" },
                                  { "ref": "Intro/StoryActions/Stage0/SetColour" }, { "ref": "Intro/StoryActions/Stage0/Narrate" } ]
                """,
                $$"""
                "seconds": {{seconds}}, "systemLanguage": "Swedish",
                "print": [ "Sounds/Rain/AudioSource.isPlaying", "Sounds/Birds/AudioSource.isPlaying", "Sounds/Birds/AudioSource.volume",
                           "Sounds/Tune/AudioSource.isPlaying", "Sounds/Tune/AudioSource.volume", "TemporaryAudioSource(chime)/SoundGroup.groupName" ],
                """,
                """
                { "name": "Localization", "components": [ { "type": "LocalizationLoader" } ] },
                { "name": "Sounds" },
                """ + Source("Rain", "ambience", "0.5", true) + Source("Birds", "ambience", "0.5", false) + Source("Tune", "music", "0.8", false) +
                """
                { "name": "Quieter", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "SoundGroupVolumeStoryAction", "fields": {
                    "groupName": "ambience", "newVolume": 0.5, "interpolationTime": 0.5 } } ] },
                { "name": "Chime", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "PlaySoundStoryAction", "fields": { "audioClips": [ { "asset": "chime" } ] } } ] },
                """,
                """ "activeAmbience": [ { "ref": "Sounds/Birds" } ], "useActiveMusic": true, "activeMusic": [ { "ref": "Sounds/Tune" } ], """,
                """{ "type": "AudioClip", "name": "loop", "fields": { "m_Length": 10 } }, { "type": "AudioClip", "name": "chime", "fields": { "m_Length": 1 } },""");
        }

        [Fact]
        public void TheAreaSwapsTheBackgroundSoundsAndTheNarratorDucksTheOtherGroupsWhileItSpeaks()
        {
            // At 0.75 s the narrator is speaking. Birds' expected 0.05 is its 0.5 source volume
            // times Quieter's 0.5 ambience level times a fifth, and Tune's 0.16 is 0.8 times a
            // fifth. Both groups are therefore expected at a fifth of their unducked volume while
            // voice1 plays.
            string speaking = Game.Play(Scene("0.75"));
            Assert.Contains("Sounds/Rain/AudioSource.isPlaying = False", speaking);
            Assert.Contains("Sounds/Birds/AudioSource.isPlaying = True", speaking);
            Assert.Contains("Sounds/Tune/AudioSource.isPlaying = True", speaking);
            Assert.Contains("Sounds/Birds/AudioSource.volume = 0.05", speaking);
            Assert.Contains("Sounds/Tune/AudioSource.volume = 0.16", speaking);
            Assert.Contains("TemporaryAudioSource(voice1) active=True", speaking);
            Assert.Contains("TemporaryAudioSource(chime)/SoundGroup.groupName = global", speaking);

            // At 2.5 s the ducking is gone. Birds keeps Quieter's half level (0.5 × 0.5 = 0.25),
            // Tune is back at 0.8, and the regex finds no temporary source still listed as active.
            string after = Game.Play(Scene("2.5"));
            Assert.Contains("Sounds/Birds/AudioSource.volume = 0.25", after);
            Assert.Contains("Sounds/Tune/AudioSource.volume = 0.8", after);
            Assert.DoesNotMatch(@"TemporaryAudioSource\(\w+\) active", after);
            // Joining both outputs checks either run for a logged exception in one assertion.
            Assert.DoesNotContain("Exception", speaking + after);
        }

        [Fact]
        public void AGroupVolumeSetWhileTheNarratorSpeaksIsPutBackUnduckedWhenTheAreaIsLeft()
        {
            // The music is turned down 0.3 s into the narrator's sentence; the finished story then leaves for the next area.
            string output = Game.Play(NarrationTests.Scene(
                """
                "stageActions": [ { "ref": "Intro/StoryActions/Stage0/SetColour" }, { "ref": "Intro/StoryActions/Stage0/Narrate" },
                                  { "ref": "Intro/StoryActions/Stage0/MusicDown" } ]
                """,
                """ "seconds": 4, "systemLanguage": "Swedish", "print": [ "Sounds/Tune/AudioSource.volume", "Map.CurrentArea" ], """,
                """
                { "name": "Sounds" },
                """ + Source("Tune", "music", "0.8", true) + """
                { "name": "MusicDown", "parent": "Intro/StoryActions/Stage0", "components": [ { "type": "SoundGroupVolumeStoryAction", "fields": {
                    "groupName": "music", "newVolume": 0.5, "interpolateVolume": false, "actionDelay": 0.3 } } ] },
                { "name": "Progress", "parent": "GUI", "components": [ { "type": "ProgressGUIController", "fields": { "window": { "ref": "GUI/Progress/Window" }, "progressBar": { "ref": "GUI/Progress/Bar" } } } ] },
                { "name": "Window", "parent": "GUI/Progress", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "Bar", "parent": "GUI/Progress" },
                { "name": "WordPrompt", "parent": "GUI", "components": [ { "type": "WordPromptController" } ] },
                { "name": "MapGUI", "parent": "GUI", "active": false, "components": [ { "type": "MapGUIController", "fields": { "window": { "ref": "GUI/MapGUI/Window" } } } ] },
                { "name": "Window", "parent": "GUI/MapGUI", "active": false, "components": [ { "type": "GUIWindow" } ] },
                { "name": "AreaControls", "parent": "GUI", "components": [ { "type": "AreaControlsGUIController", "fields": {
                    "rightArrow": { "ref": "GUI/AreaControls/RightArrow" }, "resetButton": { "ref": "GUI/AreaControls/RightArrow" }, "mapGUI": { "ref": "GUI/MapGUI" } } } ] },
                { "name": "RightArrow", "parent": "GUI/AreaControls", "components": [ { "type": "Button", "fields": { "noNormalState": true } } ] },
                """ + StoryGame.FinishedArea("Meadow", """ "PreviousArea": { "ref": "Intro" } """) + ",",
                """ "autoLeaveArea": true, "NextArea": { "ref": "Meadow" }, """,
                """{ "type": "AudioClip", "name": "loop", "fields": { "m_Length": 10 } },""", """ "ProgressBar": { "ref": "GUI/Progress" } """));

            // Meadow being current shows the area was left. The expected 0.8 equals Tune's own
            // source volume, so neither MusicDown's 0.5 nor the narrator's ducking is left on the
            // music group.
            Assert.Contains("Map.CurrentArea = Meadow (StoryActionArea)", output);
            Assert.Contains("Sounds/Tune/AudioSource.volume = 0.8", output);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
