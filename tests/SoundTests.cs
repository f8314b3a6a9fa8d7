using Xunit;

namespace Tests
{
    public class SoundTests
    {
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
            string speaking = Game.Play(Scene("0.75"));
            Assert.Contains("Sounds/Rain/AudioSource.isPlaying = False", speaking);
            Assert.Contains("Sounds/Birds/AudioSource.isPlaying = True", speaking);
            Assert.Contains("Sounds/Tune/AudioSource.isPlaying = True", speaking);
            Assert.Contains("Sounds/Birds/AudioSource.volume = 0.05", speaking);
            Assert.Contains("Sounds/Tune/AudioSource.volume = 0.16", speaking);
            Assert.Contains("TemporaryAudioSource(voice1) active=True", speaking);
            Assert.Contains("TemporaryAudioSource(chime)/SoundGroup.groupName = global", speaking);

            string after = Game.Play(Scene("2.5"));
            Assert.Contains("Sounds/Birds/AudioSource.volume = 0.25", after);
            Assert.Contains("Sounds/Tune/AudioSource.volume = 0.8", after);
            Assert.DoesNotMatch(@"TemporaryAudioSource\(\w+\) active", after);
            Assert.DoesNotContain("Exception", speaking + after);
        }
    }
}
