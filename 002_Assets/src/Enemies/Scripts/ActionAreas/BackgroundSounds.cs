/*
 * Tracks, per group name, which SoundGroups should be playing, and switches a group to a new set.
 * The switch stops the previously active sounds and every other instance of that group left out of
 * the new set, then plays new sounds that aren't already playing. Stop and Play are only called on
 * a SoundGroup once it has collected at least one audio source. A sound that is not playing yet
 * and has no audio sources is skipped and won't be played later unless this method is called
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BackgroundSounds
{
    /// <summary>
    /// The last set passed for each group name, replaced as a whole on every call.
    /// </summary>
    static Dictionary<string, List<SoundGroup>> activeAudios = new Dictionary<string, List<SoundGroup>>();

    public static void SetActiveAudios(string groupName, SoundGroup[] sounds)
    {
        SetActiveAudios(groupName, sounds != null ? new List<SoundGroup>(sounds) : null);
    }

    public static void SetActiveAudios(string groupName, List<SoundGroup> sounds)
    {
        // Nulls and duplicates are dropped, so a null or empty list stops the whole group.
        var newActive = new List<SoundGroup>();
        if (sounds != null)
        {
            for (int i = 0; i < sounds.Count; i++)
            {
                if (sounds[i] != null && !newActive.Contains(sounds[i]))
                    newActive.Add(sounds[i]);
            }
        }

        // stop the sounds that were active for this group before, and any other sound playing in the group
        List<SoundGroup> oldActive;
        if (activeAudios.TryGetValue(groupName, out oldActive))
        {
            for (int i = 0; i < oldActive.Count; i++)
            {
                if (oldActive[i] != null && !newActive.Contains(oldActive[i]))
                    Stop(oldActive[i]);
            }
        }

        var groupInstances = SoundGroup.GetAllInstancesInGroup(groupName);
        for (int i = 0; i < groupInstances.Length; i++)
        {
            if (groupInstances[i] != null && !newActive.Contains(groupInstances[i]))
                Stop(groupInstances[i]);
        }

        for (int i = 0; i < newActive.Count; i++)
        {
            var sources = GetAudioSources(newActive[i]);
            // Sounds already playing are left as they are instead of restarting.
            if (sources.Count > 0 && !IsPlaying(sources))
                newActive[i].Play();
        }

        activeAudios[groupName] = newActive;
    }

    static void Stop(SoundGroup sound)
    {
        // a sound group that has not woken up yet has no sources to stop
        if (GetAudioSources(sound).Count > 0)
            sound.Stop();
    }

    static List<AudioSource> GetAudioSources(SoundGroup sound)
    {
        var sources = new List<AudioSource>();
        sound.CollectAudioSources(sources);
        return sources;
    }

    static bool IsPlaying(List<AudioSource> sources)
    {
        for (int i = 0; i < sources.Count; i++)
        {
            if (sources[i] != null && sources[i].isPlaying)
                return true;
        }

        return false;
    }
}
