using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Container for grouping together sounds, providing controls
/// to adjust volumes on a per group basis, and ensuring only
/// the highest priority exclusive groups are played.
/// </summary>
public class SoundGroup : MonoBehaviour
{
    /// <summary>
    /// Stores the volume scaling and priority for a group of sounds.
    /// </summary>
    private class Group
    {
        string name;
        float volume = 1.0f;
        float volumeMod = 1.0f;
        int priority;
        
        List<SoundGroup> instances;

        // used for making sure we retain only the most recently
        // requested interpolating volume, as well as telling
        // active interpolations to end if we store a direct
        // volume target
        int interpolateIndex = -1;
        int modInterpolateIndex = -1;

        /// <summary>
        /// Priority is stored exactly as given here; only SetPriority clamps it to 0..255.
        /// </summary>
        public Group(string name, float volume, int priority)
        {
            this.name = name;
            this.volume = volume;
            this.volumeMod = 1.0f;
            this.priority = priority;

            this.instances = new List<SoundGroup>();
        }
        
        public string Name
        {
            get { return name; }
        }
        
        public float Volume
        {
            // Effective group volume, e.g. volume 0.8 with the exclusive modifier 0.2 gives 0.16.
            get { return volume * volumeMod; }
        }
        
        public float UnscaledVolume
        {
            get { return volume; }
        }
        
        public float VolumeMod
        {
            get { return volumeMod; }
        }
        
        public int Priority
        {
            get { return priority; }
        }
        
        /// <summary>
        /// Token for volume interpolations: each new routine takes the next value, so older
        /// routines see a mismatch and stop. Setting -1 stops them all.
        /// </summary>
        public int InterpolateIndex
        {
            get { return interpolateIndex; }
            set { interpolateIndex = value; }
        }
        
        public int ModInterpolateIndex
        {
            get { return modInterpolateIndex; }
            set { modInterpolateIndex = value; }
        }
        
        public int InstanceCount
        {
            get { return instances.Count; }
        }
        
        public IEnumerable<SoundGroup> Instances
        {
            get { return instances; }
        }

        public void AddInstance(SoundGroup instance)
        {
            instances.Add(instance);
        }

        public void RemoveInstance(SoundGroup instance)
        {
            instances.Remove(instance);
        }

        public void SetVolume(float volume)
        {
            this.volume = Mathf.Clamp01(volume);

            UpdateVolumes();
        }

        public void SetVolumeMod(float volumeMod)
        {
            this.volumeMod = Mathf.Clamp01(volumeMod);

            UpdateVolumes();
        }

        void UpdateVolumes()
        {
            // Each source ends up at awake volume × instance volume × group total, e.g. 0.5 × 0.8
            // × 0.5 = 0.2.
            var total = volume * volumeMod;
            for (int i = 0; i < instances.Count; i++)
                instances[i].SetVolume(instances[i].volume * total);
        }

        public void SetPriority(int priority)
        {
            // Priority 0 never takes part in exclusivity, because Play and ResetExclusiveStatus
            // only consider priorities above 0.
            this.priority = Mathf.Clamp(priority, 0, 255);
        }

        public void Stop()
        {
            for (int i = 0; i < instances.Count; i++)
            {
                instances[i].Stop();
            }
        }

        /// <summary>
        /// Every waiting instance is ranked by its group's priority. A higher priority clears the
        /// list, and an equal one appends, so the list holds only the top-priority waiters.
        /// </summary>
        public void CollectWaitingExclusive(List<SoundGroup> sounds, ref int maxExclusivePrio)
        {
            foreach (var instance in instances)
            {
                if (!instance.isWaitingExclusive)
                    continue;

                if (priority > maxExclusivePrio)
                {
                    maxExclusivePrio = priority;
                    sounds.Clear();
                    sounds.Add(instance);
                }
                else if (priority == maxExclusivePrio)
                {
                    sounds.Add(instance);
                }
            }
        }

        /// <summary>
        /// Turning exclusivity off moves the instance to waiting and lowers the global playing
        /// count, which keeps that count matched to the instances still flagged exclusive.
        /// </summary>
        public void SetExclusive(bool enabled)
        {
            for (int i = 0; i < instances.Count; i++)
            {
                if (enabled == instances[i].isExclusive)
                    continue;

                instances[i].isExclusive = enabled;
                instances[i].isWaitingExclusive = !enabled;

                if (!enabled)
                    exclusivePlayingCount--;
            }
        }
        
        public void CollectAudioSources(List<AudioSource> audioSources)
        {
            for(int i = 0; i < instances.Count; i++)
                instances[i].CollectAudioSources(audioSources);
        }
    }
    
    /// <summary>
    /// Name under which the delayed volume reset is queued, so that Play can cancel it.
    /// </summary>
    const string ExclusiveJobName = "ResetExclusiveSound";

    /// <summary>
    /// Shared by all instances. Groups are created on first lookup and are never removed except by
    /// RemoveGroup or an editor reload.
    /// </summary>
    static Dictionary<string, Group> s_groups = new Dictionary<string, Group>();
    static bool hasLoadedSettings = false;
    
    //temporary volume and prio for setgroupvolumes
    static List<string> temporaryVolGroups = null;
    static float temporaryVolume = 1f;
    
    //the current highest exclusive priority to play (-1 means it can't detect a playing source yet)
    static int exclusivePrio = -1;
    //the amount of exclusive sounds that are currently playing (all sources in a group = 1 exclusive sound)
    static int exclusivePlayingCount = 0;
    //the amount of time after the last exclusive sound has been stopped before the volumes it affects are reset
    static float exclusiveIdleTime = 0.2f;
    //the volume of the unmuted sounds when exclusive sounds are playing
    static float exclusiveOtherVolume = 0.2f;
    //the fade time when non-muted sounds fade out and fade back in with exclusivity
    static float exclusiveOtherFadeTime = 0f;
    //the fade time when sounds fade-out and fade-in after an exclusive sound or the re-exclusive reset time (whichever
    //level is higher) (if interrupted mid-verge, it'll continue with the unfinished time)
    static float exclusiveOtherResetTime = 0f;

    // volume multiplier
    [Range(0, 1)] [SerializeField] float volume = 1f;

    // real sources we control
    AudioSource[] audioSources;
    
    // used for determining exclusivity and when to switch to
    // another exclusive
    bool isExclusive;
    bool isWaitingExclusive;

    // sources to control instead of the ones found in the children
    public AudioSource[] manualRegister;

    // used so we don't have to re-calculate
    // defaults after modifying it
    float[] awakeVolumes;

    // the group we are associated with and group's volume
    Group registeredGroup;
    // group name
    public string groupName = "global";

    // indicates whether we should keep checking for stopped playback after they're all stopped.
    public bool checkForStopped = true;

    // used for quitting so exclusive handling is skipped while the application shuts down
    bool isQuitting;

    /// <summary>
    /// Gets or sets the volume.
    /// </summary>
    public float Volume
    {
        get
        {
            return volume;
        }
        // Clamps the instance volume and applies it at once with the group's current, possibly
        // ducked, volume.
        set
        {
            volume = Mathf.Clamp01(value);

            var groupVolume = GetGroupVolume(groupName);
            SetVolume(volume * groupVolume);
        }
    }

    // the idle time when the last exclusive sound has stopped playing and the time when the
    // exclusive sound is reassigned to this sound source before it resets the volume in the same situation
    public static float ExclusiveIdleTime
    {
        get { return exclusiveIdleTime; }
        // Clamped to zero or more. Reload clamps the same setting to 0..1.
        set { exclusiveIdleTime = Mathf.Max(value, 0f); }
    }
    
    // the volume of what to set the sound group volume levels to when playing an exclusive sound
    public static float ExclusiveOtherVolume
    {
        get { return exclusiveOtherVolume; }
        set { exclusiveOtherVolume = Mathf.Clamp01(value); }
    }
    
    // the amount of time it takes to fade out the sounds that are being audible before an
    // exclusive sound has been played
    public static float ExclusiveOtherFadeTime
    {
        get { return exclusiveOtherFadeTime; }
        set { exclusiveOtherFadeTime = Mathf.Max(value, 0f); }
    }
    
    // the amount of time to wait before interpolating back to normal audio
    // after an exclusive sound has been cleared up.
    public static float ExclusiveOtherResetTime
    {
        get { return exclusiveOtherResetTime; }
        set { exclusiveOtherResetTime = Mathf.Max(value, 0f); }
    }

    /// <summary>
    /// Unity's Awake message.
    /// </summary>
    void Awake()
    {
        // Settings are loaded only once, by the first SoundGroup to wake.
        if (!hasLoadedSettings)
        {
            hasLoadedSettings = true;
            Reload();
        }

        // collect audio sources
        if (manualRegister == null || manualRegister.Length == 0)
        {
            // Base volumes are captured before any scaling, so later volume changes always
            // multiply from these originals. With no sources, awakeVolumes stays null, and every
            // loop over audioSources has zero length.
            audioSources = GetComponentsInChildren<AudioSource>();

            if (audioSources != null && audioSources.Length > 0)
            {
                awakeVolumes = new float[audioSources.Length];

                for (int i = 0; i < audioSources.Length; i++)
                    awakeVolumes[i] = audioSources[i].volume;
            }
        }
        else
        {
            audioSources = manualRegister;

            awakeVolumes = new float[audioSources.Length];

            for (int i = 0; i < audioSources.Length; i++)
                awakeVolumes[i] = audioSources[i].volume;
        }
    }

    void OnEnable()
    {
        // register with the new group
        RegisterGroup();
    }
    
    void OnApplicationQuit()
    {
        isQuitting = true;
    }

    void OnDisable()
    {
        // This must run before the group is cleared, because OnStopExclusive reads registeredGroup
        // for the priority. It is skipped while quitting, so no reset jobs or coroutines start
        // during shutdown.
        if (!isQuitting && isExclusive)
            OnStopExclusive();
        
        // remove ourself from the group we are currently in
        if (registeredGroup != null)
        {
            registeredGroup.RemoveInstance(this);
            registeredGroup = null;
        }
    }

    void Update()
    {
        // currently only runs if a sound has stopped playing, to check if we should fade out exclusive sounds.
        if (checkForStopped && isExclusive)
        {
            var allStopped = true;
            
            for (int i = 0; i < audioSources.Length; i++)
            {
                if (!audioSources[i].isPlaying)
                    continue;
                
                allStopped = false;
                break;
            }
            
            if (allStopped)
            {
                OnStopExclusive();
            }
        }

    }
    
    /// <summary>
    /// Registers the sound group to the sound's assigned group, calculates the volume and priority for it, and signs it as exclusive.
    /// </summary>
    public void RegisterGroup()
    {
        // remove from old group
        if (registeredGroup != null)
        {
            registeredGroup.RemoveInstance(this);
            registeredGroup = null;
        }

        // get the new group
        registeredGroup = GetGroup(groupName);

        // set volume
        SetVolume(volume * registeredGroup.Volume);

        // add ourself
        registeredGroup.AddInstance(this);
    }

        
    /// <summary>
    /// Plays the sound, evaluating its group priority and seeing whether or not it should be played depending on that.
    /// If sound is exclusive, also stops every other exclusive sound if it's playing.
    /// </summary>
    public void Play()
    {
        // check priority.
        int prio = registeredGroup != null ? registeredGroup.Priority : GetGroupPriority(groupName);
        // Priority 0 or below means the sound is never exclusive and never waits.
        if (prio > 0)
        {
            // plays the sound with a higher priority than our current playing exclusive sound.
            // may also play a sound with the same priority if its the exact same as our current playing exclusive sound.
            if (prio >= exclusivePrio)
            {
                // stops any pending resets in case the idle time is above 0
                if (exclusivePlayingCount == 0)
                    TimedJobs.TerminateJobs(ExclusiveJobName);
                
                // allows us to play the sound immediately without having to use the MakeExclusive() method, which would
                // slow down the process because of the iterations required.
                bool firstPlay = prio == exclusivePrio;
                exclusivePrio = prio;
                // The count is raised only on the transition to exclusive, so replaying an
                // exclusive sound does not count twice.
                if (!isExclusive)
                    exclusivePlayingCount++;
                isExclusive = true;
                isWaitingExclusive = false;

                if (!firstPlay)
                    TempSetGroupVolumes(exclusiveOtherVolume, exclusivePrio);
            }
            // if the sound has less priority than our current playing exclusive sound, don't play it.
            else
            {
                isExclusive = false;
                isWaitingExclusive = true;
            }
        }
        // if the sound has no priority, it shouldn't be exclusive and shouldn't wait to be exclusive.
        else
        {
            isExclusive = false;
            isWaitingExclusive = false;
        }

        // Sources that are already playing are left alone rather than restarted.
        for (int i = 0; i < audioSources.Length; i++)
        {
            if (audioSources[i].isPlaying)
                continue;

            audioSources[i].Play();
        }
    }

    /// <summary>
    /// Stops all audio sources.
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < audioSources.Length; i++)
        {
            if (!audioSources[i].isPlaying)
                continue;

            audioSources[i].Stop();
        }
    }

    /// <summary>
    /// Collects audio sources for thie group.
    /// </summary>
    public void CollectAudioSources(List<AudioSource> audioSources)
    {
        if (this.audioSources != null)
            audioSources.AddRange(this.audioSources);
    }

    /// <summary>
    /// Gets or creates a group with the specified name.
    /// </summary>
    static Group GetGroup(string groupName)
    {
        Group group;
        // Any lookup, including volume and priority queries, creates a missing group with volume 1
        // and priority 0, and that group then appears in GetGroups.
        if (!s_groups.TryGetValue(groupName, out group))
        {
            group = new Group(groupName, 1.0f, 0);
            s_groups.Add(groupName, group);
        }

        return group;
    }

    /// <summary>
    /// A queryable version of the groups' sound volumes. Useful for giving sounds a volume depending on their group.
    /// </summary>
    public static float GetGroupVolume(string groupName)
    {
        var group = GetGroup(groupName);
        
        return group.Volume;
    }
    
    /// <summary>
    /// A queryable version of the groups' sound volumes, but without adding the exclusive sounds multiplier
    /// </summary>
    public static float GetGroupUnscaledVolume(string groupName)
    {
        var group = GetGroup(groupName);
        
        return group.UnscaledVolume;
    }

    /// <summary>
    /// Sets the group's volume.
    /// </summary>
    public static void SetGroupVolume(string groupName, float groupVolume)
    {
        var group = GetGroup(groupName);
        
        // reset interpolation
        group.InterpolateIndex = -1;
        
        group.SetVolume(groupVolume);
    }
    
    /// <summary>
    /// Sets the group's volume, except with interpolation
    /// </summary>
    public static void InterpolateSetGroupVolume(string groupName, float groupVolume, float interpolateTime)
    {
        var group = GetGroup(groupName);
        
        // The start value is the scaled volume (volume × modifier), but the routine writes it back
        // as the unscaled volume.
        GlobalFarmManagers.RunCoroutine(InterpolateGroupVolumeRoutine(group, group.Volume, groupVolume,
            interpolateTime));
    }
    
    static IEnumerator InterpolateGroupVolumeRoutine(Group group, float fromVolume, float toVolume, float time)
    {
        float timer = 0f;
        var ourInterpolateIndex = ++(group.InterpolateIndex);

        // A time of 0 or less skips the loop and jumps straight to the target. Example: time 0.5
        // at timer 0.25 gives t 0.5, so 1 → 0 yields 0.5.
        while (timer < time)
        {
            if (group.InterpolateIndex != ourInterpolateIndex)
                yield break;
            
            var t = timer / time;
            
            group.SetVolume(Mathf.Lerp(fromVolume, toVolume, t));
            
            timer += Time.deltaTime;
            
            yield return null;
        }
        
        // Only the latest routine writes the final value and releases the token.
        if (group.InterpolateIndex == ourInterpolateIndex)
        {
            group.SetVolume(toVolume);
            group.InterpolateIndex = -1;
        }
    }
    
    /// <summary>
    /// Interpolates the group's volume modifier instead of its real volume
    /// </summary>
    static IEnumerator InterpolateGroupVolumeModRoutine(Group group, float fromVolumeMod, float toVolumeMod, float time)
    {
        float timer = 0f;
        var ourInterpolateIndex = ++(group.ModInterpolateIndex);

        while (timer < time)
        {
            if (group.ModInterpolateIndex != ourInterpolateIndex)
                yield break;
            
            var t = timer / time;
            
            group.SetVolumeMod(Mathf.Lerp(fromVolumeMod, toVolumeMod, t));
            
            timer += Time.deltaTime;
            
            yield return null;
        }
        
        if (group.ModInterpolateIndex == ourInterpolateIndex)
        {
            group.SetVolumeMod(toVolumeMod);
            group.ModInterpolateIndex = -1;
        }
    }
    
    /// <summary>
    /// Modifies the levels of other groups that are currently not exclusive (the ones below the input priority); used
    /// for when a new exclusive sound has been played (or replayed).
    /// </summary>
    static void TempSetGroupVolumes(float groupVolume, int exceptPrio)
    {
        // Groups at or above exceptPrio keep modifier 1. Every other group loses exclusivity and
        // is ducked, e.g. to 0.2, so a group at 0.8 plays at 0.16.
        groupVolume = Mathf.Clamp01(groupVolume);
        temporaryVolume = groupVolume;
        
        //collect the list of the exclusive groups so they dont get affected by the reduced volumes
        temporaryVolGroups = new List<string>();
        foreach (var group in s_groups)
        {
            if (group.Value.Priority >= exceptPrio)
            {
                temporaryVolGroups.Add(group.Key);
            }
        }
        
        //for every group that isn't an exclusive group, change the volume to match both their previous
        //exclusive state and our new exclusive state
        foreach (var group in s_groups)
        {
            if (!temporaryVolGroups.Contains(group.Key))
            {
                group.Value.SetExclusive(false);
                if (exclusiveOtherFadeTime > 0)
                {
                    // No fade is started when the modifier is already at the target.
                    if ((group.Value.VolumeMod != temporaryVolume))
                    {
                        GlobalFarmManagers.RunCoroutine(InterpolateGroupVolumeModRoutine(group.Value,
                            group.Value.VolumeMod, temporaryVolume, exclusiveOtherFadeTime));
                    }
                }
                else
                {
                    group.Value.SetVolumeMod(groupVolume);
                }
            }
            else if (exclusiveOtherFadeTime > 0 && group.Value.VolumeMod != 1f)
            {
                GlobalFarmManagers.RunCoroutine(InterpolateGroupVolumeModRoutine(group.Value,
                    group.Value.VolumeMod, 1f, exclusiveOtherFadeTime));
            }
            else if (exclusiveOtherFadeTime <= 0)
            {
                group.Value.SetVolumeMod(1f);
            }
        }
    }
    
    /// <summary>
    /// Resets the groups that were modified in the TempSetGroupVolumes() method back to 1 for all the other sounds
    /// </summary>
    static void TempResetGroupVolumes()
    {
        //resets all the other sounds' volumes to what they should be outside of exclusive playing
        foreach (var group in s_groups)
        {
            // Only groups that are still ducked are faded back, using the reset time rather than
            // the fade time.
            if (group.Value.VolumeMod != 1)
            {
                if (exclusiveOtherResetTime > 0)
                {
                    GlobalFarmManagers.RunCoroutine(InterpolateGroupVolumeModRoutine(group.Value,
                        group.Value.VolumeMod, 1f, exclusiveOtherResetTime));
                }
                else
                {
                    group.Value.SetVolumeMod(1f);
                }
            }
        }
        
        temporaryVolume = 1f;
        
        //resets the list of the exclusive groups in memory
        if (temporaryVolGroups != null)
        {
            temporaryVolGroups.Clear();
            temporaryVolGroups = null;
        }
    }

    /// <summary>
    /// A queryable version of the groups' priorities.
    /// </summary>
    public static int GetGroupPriority(string groupName)
    {
        var group = GetGroup(groupName);

        return group.Priority;
    }

    /// <summary>
    /// Sets the group's priority.
    /// </summary>
    public static void SetGroupPriority(string groupName, int groupPriority)
    {
        var group = GetGroup(groupName);
        
        group.SetPriority(groupPriority);
    }

    /// <summary>
    /// Stops every sound that is part of the specified group.
    /// </summary>
    public static void StopGroup(string groupName)
    {
        var group = GetGroup(groupName);

        group.Stop();
    }

    /// <summary>
    /// Gets an array of all groups by name.
    /// </summary>
    public static string[] GetGroups()
    {
        var result = new string[s_groups.Count];
        s_groups.Keys.CopyTo(result, 0);

        return result;
    }

    /// <summary>
    /// Removes the group with the specified name.
    /// </summary>
    public static void RemoveGroup(string groupName)
    {
        // Instances that still hold the removed group keep using it. A later lookup of the same
        // name creates a new group.
        s_groups.Remove(groupName);

        // WARNING: this method is specifically not including
        // removing the group from any children. you need to
        // do that yourself before removing the group itself,
        // since the children need their Awake method to
        // be called again to potentially reset their
        // Volume property.
    }
    
    public static AudioSource[] GetAllAudioSourcesInGroup(string groupName)
    {
        var group = GetGroup(groupName);
        if (group != null)
        {
            var result = new List<AudioSource>();
            
            group.CollectAudioSources(result);

            return result.ToArray();
        }

        return new AudioSource[0];
    }

    public static SoundGroup[] GetAllInstancesInGroup(string groupName)
    {
        var group = GetGroup(groupName);
        if (group != null)
        {
            var result = new List<SoundGroup>();
            // Copied into a new array so callers cannot change the group's instance list.
            result.AddRange(group.Instances);
            return result.ToArray();
        }

        return new SoundGroup[0];
    }

    public static void Reload()
    {
        var settingsAsset = Resources.Load("Settings/SoundGroups", typeof(TextAsset)) as TextAsset;
        if (settingsAsset != null)
            Reload(settingsAsset.text);
    }

    public static void Reload(string settings)
    {
        // Groups are cleared only in the editor outside play mode. At runtime, existing groups
        // keep their instances and only get new values.
        if (Application.isEditor && !Application.isPlaying)
        {
            // only reset the groups in editor mode
            s_groups.Clear();
        }
        
        //reset the exclusive other volume to 0.2
        exclusiveOtherVolume = 0.2f;

        // Lines are split on '\n' only. A trailing '\r' is accepted because the number parsers
        // allow trailing whitespace.
        var lines = settings.Split('\n');
        foreach (var line in lines)
        {
            if (string.IsNullOrEmpty(line))
                continue;

            var datum = line.Split(':');
            // process a group if it has three datums
            if (datum.Length == 3)
            {
                var name = datum[0];

                float volume;
                if (float.TryParse(datum[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out volume))
                {
                    int priority;
                    if (int.TryParse(datum[2], out priority))
                    {
                        // This goes through SetGroupVolume, so it also stops any running
                        // interpolation and clamps the volume to 0..1.
                        SetGroupVolume(name, volume);
                        SetGroupPriority(name, priority);
                    }
                    else
                    {
                        Debug.LogWarning("Failed to parse priority from group settings: " + datum[2]);
                    }
                }
                else
                {
                    Debug.LogWarning("Failed to parse volume from group settings: " + datum[1]);
                }
            }
            // process idle time, exclusive volume, and exclusive fade and reset times if we have two datums
            else if (datum.Length == 2)
            {
                switch (datum[0])
                {
                    case "exclusiveIdleTime":
                        if (float.TryParse(datum[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out exclusiveIdleTime))
                        {
                            //clamp the value between 0 and 1 (just in case)
                            exclusiveIdleTime = Mathf.Clamp01(exclusiveIdleTime);
                        }
                        else
                        {
                            exclusiveIdleTime = 0.2f;
                            Debug.LogWarning("Failed to parse exclusiveIdleTime from group settings: " + datum[1]);
                        }
                        break;
                    case "exclusiveOtherVolume":
                        if (float.TryParse(datum[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out exclusiveOtherVolume))
                        {
                            //clamp the value between 0 and 1 (just in case)
                            exclusiveOtherVolume = Mathf.Clamp01(exclusiveOtherVolume);
                        }
                        else
                        {
                            exclusiveOtherVolume = 0.2f;
                            Debug.LogWarning("Failed to parse exclusiveOtherVolume from group settings: " + datum[1]);
                        }
                        break;
                    case "exclusiveOtherFadeTime":
                        if (float.TryParse(datum[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out exclusiveOtherFadeTime))
                        {
                            //clamp the value between 0 and 1 (just in case)
                            exclusiveOtherFadeTime = Mathf.Clamp01(exclusiveOtherFadeTime);
                        }
                        else
                        {
                            exclusiveOtherFadeTime = 0f;
                            Debug.LogWarning("Failed to parse exclusiveOtherFadeTime from group settings: " + datum[1]);
                        }
                        break;
                    case "exclusiveOtherResetTime":
                        if (float.TryParse(datum[1], NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent | NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out exclusiveOtherResetTime))
                        {
                            //clamp the value between 0 and 1 (just in case)
                            exclusiveOtherResetTime = Mathf.Clamp01(exclusiveOtherResetTime);
                        }
                        else
                        {
                            exclusiveOtherResetTime = 0f;
                            Debug.LogWarning("Failed to parse exclusiveOtherResetTime from group settings: " + datum[1]);
                        }
                        break;
                    default:
                        Debug.LogWarning("Found invalid setting type in group settings: " + datum[0]);
                        break;
                }
            }
            else
            {
                Debug.LogWarning("Found invalid line in group settings: " + line);
            }
        }
    }

    // called when exclusive sound has stopped playing
    void OnStopExclusive()
    {
        //only do so if sound was exclusive sound
        if (isExclusive)
        {
            isExclusive = false;
            
            int prio = registeredGroup != null ? registeredGroup.Priority : GetGroupPriority(groupName);
            //check if our sound still has the same prio as the reserved exclusive priority
            if (exclusivePrio == prio)
            {
                exclusivePlayingCount--;
                //check if there are still other sounds that are still exclusive sounds. if not, reset the exclusive
                //timer
                if (exclusivePlayingCount == 0)
                {
                    // The last exclusive sound has stopped. Promote waiting sounds first, and only
                    // if there are none, schedule the volume restore after the idle time.
                    if (!ResetExclusiveStatus())
                    {
                        TimedJobs.EnqueueJob(ExclusiveJobName, exclusiveIdleTime, TempResetGroupVolumes);
                    }
                }
            }
        }
    }
    
    // looks through all the other sounds to see if they can play instead.
    // on success, returns true. on failure, returns false.
    bool ResetExclusiveStatus()
    {
        // using -1 because having zero wont play any sound if it's above 0
        int newExclusivePrio = -1;
        var exclusiveSounds = new List<SoundGroup>();

        // go through the groups and collect the waiting exclusive sources
        // with the highest priority
        foreach (var group in s_groups)
        {
            // Groups with priority 0 or below are never promoted, so newExclusivePrio stays -1
            // unless a waiting sound with positive priority exists.
            if (group.Value.Priority <= 0)
                continue;

            group.Value.CollectWaitingExclusive(exclusiveSounds, ref newExclusivePrio);
        }
        
        //collect the list of the exclusive groups so they dont get affected by the reduced volumes
        
        if (newExclusivePrio >= 0)
        {
            temporaryVolGroups = new List<string>();
            foreach (var group in s_groups)
            {
                if (group.Value.Priority >= newExclusivePrio)
                {
                    temporaryVolGroups.Add(group.Key);
                }
            }
        }
        else
        {
            temporaryVolGroups = null;
        }
        

        exclusivePrio = newExclusivePrio;
        // The count is rebuilt from scratch to match exactly the sounds promoted below.
        exclusivePlayingCount = 0;
        //play the exclusive sounds that the method found
        if (newExclusivePrio >= 0)
        {
            foreach (var sound in exclusiveSounds)
            {
                sound.isExclusive = true;
                exclusivePlayingCount++;
            }
            
            TempSetGroupVolumes(exclusiveOtherVolume, exclusivePrio);
            
            return true;
        }
        
        return false;
    }

    void SetVolume(float volume)
    {
        // Index j lines up with awakeVolumes because both arrays were built together in Awake.
        for (int j = 0; j < audioSources.Length; j++)
            audioSources[j].volume = awakeVolumes[j] * volume;
    }
    
    /// <summary>
    /// Allows you to change the volume of the current sound
    /// </summary>
    public void SetVolume(float newVolume, float groupVolume)
    {
        // Unlike the Volume property, the caller supplies the group volume, so it can apply a
        // value other than the group's current one.
        volume = Mathf.Clamp01(newVolume);
        SetVolume(volume * groupVolume);
    }
}
