using UnityEngine;
/// <summary>
/// Plays clips one after another, taking the active character's queue when one matches and
/// audioQueue otherwise. The action reports done as soon as playback starts, so the rest of the
/// queue plays on while the story moves ahead.
/// </summary>
public class PlaySoundQueueStoryAction : StoryAction
{
    [System.Serializable]
    public class CharacterSpecificAudio
    {
        public Toys.ToyType toyType;
        public QueuedAudio[] audioQueue;
    }

    [System.Serializable]
    public class QueuedAudio
    {
        public AudioClip audioClip;
        /// <summary>
        /// Extra seconds to wait after this clip before the next one starts. For example, a 2.5 s
        /// clip with 0.5 here starts the next clip 3 s after this one.
        /// </summary>
        public float additionalTime = 0.0f;
    }

    public CharacterSpecificAudio[] characterSpecificAudio;

    public QueuedAudio[] audioQueue;

    public AudioSource source;
    public StoryCondition runUntilCondition;

    public float pitch = 1.0f;
    public float volume = 1.0f;

    private bool startPlaying = false;
    private bool finishedPlaying = false;
    private float nextSoundTimer = 0.0f;
    private float nextSoundTime = 0.0f;
    private int currentSoundIndex = 0;

    private void Start() 
    {
        if (source == null) {
            source = GetComponent<AudioSource>();
        }
    }

    public override void InitializeAction(bool repeated) 
    {
        startPlaying = false;
        finishedPlaying = false;
        currentSoundIndex = 0;
    }

    private QueuedAudio GetNextAudioClip() 
    {
        int index = currentSoundIndex;
        //We first check if the queue is empty (length is zero)
        //Then we find the character specific audio and get the next audio clip 
        //based on the character. If there is no character specific audio then
        //the audio queue will be used.

        if (characterSpecificAudio.Length > 0) {
            PlayerManager.SpawnedCharacterInfo currentToy = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (currentToy != null) {
                Toys.ToyType type = currentToy.characterType;

                for (int i = 0; i < characterSpecificAudio.Length; i++) {
                    
                    // A character entry is used only while index is inside its queue. Past its
                    // end, lookup falls through to audioQueue at the same index.
                    if (characterSpecificAudio[i].toyType == type && index < characterSpecificAudio[i].audioQueue.Length) {
                        return characterSpecificAudio[i].audioQueue[index];
                    }

                }

            }
        }

        if (audioQueue.Length > 0 && index < audioQueue.Length) {
            return audioQueue[index];
        }

        return null;
    }

    public override void ExecuteAction() 
    {  
        // Every execution restarts from the first clip.
        currentSoundIndex = 0;
        QueuedAudio clip = GetNextAudioClip();
        if (clip != null) {
            nextSoundTime = clip.audioClip.length + clip.additionalTime;
            if (source != null) {
                source.loop = false;
                source.pitch = pitch;
                source.volume = volume;
                source.clip = clip.audioClip;
                source.Play();   
            }
            else {
                // Without a source the clip plays as a 2D sound at the origin. DeinitializeAction
                // stops only source, so clips played this way run to their end.
                GlobalCustomSound.Play2DClip(clip.audioClip, Vector3.zero, volume, "global");
            }
        }
        
        startPlaying = true;
    }

    private void Update() 
    {
        // The next clip starts once the timer reaches the previous clip's length plus its
        // additionalTime. A null from GetNextAudioClip ends the queue.
        if (startPlaying && !finishedPlaying) 
        {
            nextSoundTimer += Time.deltaTime;
            if (nextSoundTimer >= nextSoundTime)
            {
                currentSoundIndex++;
                nextSoundTimer = 0.0f;

                QueuedAudio clip = GetNextAudioClip();
                if (clip != null) {
                    nextSoundTime = clip.audioClip.length + clip.additionalTime;

                    if (source != null) {
                        source.loop = false;
                        source.pitch = pitch;
                        source.volume = volume;
                        source.clip = clip.audioClip;
                        source.Play();   
                    }
                    else {
                        GlobalCustomSound.Play2DClip(clip.audioClip, Vector3.zero, volume, "global");
                    }
                }
                else {
                    finishedPlaying = true;
                }
            }       

            //For some reason we've found we need to have 
            //conditions in the SoundQueue lasting longer than the audio clips, 
            //in those cases we use this version. In most cases it's still reccomended
            //to use NoLongerPlayingCondition within any waiting conditions system
            if (runUntilCondition != null) {
                // This only stops further clips from being scheduled. The clip already playing is
                // not stopped here.
                if (runUntilCondition.IsConditionMet()) {
                    finishedPlaying = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Done right after ExecuteAction, so the story never waits for the queue.
    /// </summary>
    public override bool IsActionDone() 
    {
        //We don't need to wait for millions, billion sounds.
        return startPlaying;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        if (source != null) {
            source.Stop();
        }
        // Clearing startPlaying stops Update from scheduling any more clips.
        startPlaying = false;
        base.DeinitializeAction(reset);
    }

}
