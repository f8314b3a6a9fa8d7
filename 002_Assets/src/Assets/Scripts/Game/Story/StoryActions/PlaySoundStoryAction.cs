using UnityEngine;

/**
 * Summary: Plays one of the sounds between 'audioClips' at the 
 * position of this GameObject.
 * Remember that this isn't a simple story action as the nature of sound
 * requires a bit more fiddling.
 * Don't forget that faraway sounds are harder to hear, as such you should make
 * sure the audio source receiving the audio clip have a range in which it can
 * theoretically still be heard by the hardware.
 */
public class PlaySoundStoryAction : StoryAction 
{
    [System.Serializable]
    public class CharacterSpecificAudio
    {
        public Toys.ToyType toyType;
        public AudioClip[] audioClips;
    }

    //The AudioClip to play
    public CharacterSpecificAudio[] characterSpecificAudio;
    public AudioClip[] audioClips;
    public AudioSource source;
    public StoryCondition runUntilCondition;

    //Loop the sound, this will mean the sound will be played many times AND the action won't finish
    //until after 'loopingTime'.
    public bool looping = false;
    /// <summary>
    /// When set, IsActionDone waits for the clip to end. This is ignored for looping sounds.
    /// </summary>
    public bool blockUntilFinished = false;
    public bool fading = false;

    //The time that the sound will be played in the loop.
    //This time runs parallelly to the clip's length.
    public float loopingTime = 0;
    /// <summary>
    /// Only when looping, waitForLoop and a source are all set does the action wait for loopingTime
    /// or runUntilCondition. Any other looping sound reports done at once and keeps playing until
    /// deinitialized.
    /// </summary>
    public bool waitForLoop = false;
    public float pitch = 1.0f;
    public float volume = 1.0f;
    /// <summary>
    /// Seconds for a full fade. The rate is volume / fadeTime per second, so volume 0.8 with
    /// fadeTime 2 changes by 0.4 each second.
    /// </summary>
    public float fadeTime = 1.0f;

    private bool playedSound = false;
    private bool loopingDone = false;
    private float loopTimer = 0;
    private bool isFadingOut = false;
    private float finishedSoundAtTime = 0;

    private void Start()
    {
        if (source == null)
            source = GetComponent<AudioSource>(); 
    }

    public override void InitializeAction(bool repeated)
    {
        playedSound = false;
        loopingDone = false;
        loopTimer = 0;
    }

    /// <summary>
    /// Character entries with an empty clip list are skipped. Returns null when nothing usable is
    /// set, and ExecuteAction then plays nothing.
    /// </summary>
    private AudioClip GetRandomClip() {

        //If we have a CharacterSpecificAudio then we try to find the clip corresponding to the character.
        //If not, it will either be the only clip in the audioClips list, or a random clip one from it.
        if (characterSpecificAudio.Length > 0) {
            PlayerManager.SpawnedCharacterInfo currentToy = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (currentToy != null) {
                Toys.ToyType type = currentToy.characterType;
                
                for (int i = 0; i < characterSpecificAudio.Length; i++) {
                    if (characterSpecificAudio[i].toyType == type && characterSpecificAudio[i].audioClips.Length > 0) {
                        int audioIndex = Random.Range(0, characterSpecificAudio[i].audioClips.Length);
                        return characterSpecificAudio[i].audioClips[audioIndex];
                    }
                }

            }
        }
        
        //If only one clip is set, return it, otherwise a random one.
        //If none is set, return null
        if (audioClips.Length > 0) {

            if (audioClips.Length > 1) {
                int index = Random.Range(0, audioClips.Length);
                return audioClips[index];
            } else {
                return audioClips[0];
            }
            
        }

        return null;
    }

    public override void ExecuteAction() 
    {        
        AudioClip clip = GetRandomClip();

        //If the sound is looping, loopingDone is initially FALSE. In Update() we then make
        //sure the sound has been played for the appropriate length of time to set
        //loopingDone as TRUE. We initially set LoopingDone as TRUE if this is not looping
        loopingDone = true;
        
        if (clip != null) {

            if (source != null) {
                
                source.loop = looping;
                source.pitch = pitch;
                if(fading) {
                    // A fading sound starts silent and Update raises it to volume.
                    source.volume = 0;
                } else {
                    source.volume = volume;
                }
                // The clip is not restarted when the same clip is already playing, so re-executing
                // a looping sound continues it instead of jumping back to the start.
                if (source.clip != clip || !source.isPlaying) {
                    source.clip = clip;
                    source.Play();
                }

                if (looping && waitForLoop)
                    loopingDone = false;

            } else {        
                // Plays at this object's position; pitch is not passed on this path.
                GlobalCustomSound.Play2DClip(clip, base.transform.position, volume, "global");

                if (looping)
                    Debug.LogWarning("Trying to play looping audio without audio source", this);

                //This is a staggering hack. Because sometimes the 2D clips don't have 
                //a corresponding audio source.
                finishedSoundAtTime = Time.time + clip.length;
            }
        }
            
        playedSound = true;

    }
    
    private void Update()
    {
        //Do nothing if this is the first frame of execution, because:
        //There might not be an audio source
        //OR
        //The audio source hasn't got enough time to start playing, and
        //therefore it will falsely assume that there is no longer meant
        //to be anything playing.

        if (playedSound) 
        {
            if (!isFadingOut) 
            {
                // Timed loop: fades in at volume / fadeTime per second, then ends on
                // runUntilCondition if one is set, otherwise after loopingTime seconds. source is
                // non-null here, because loopingDone only starts false when ExecuteAction had a
                // source.
                if (looping && !loopingDone && waitForLoop) {

                    if (fading && source.volume < volume) {
                        float soundPerTime = volume / fadeTime;
                        float incVol = Mathf.MoveTowards(source.volume, volume, soundPerTime * Time.deltaTime);
                        source.volume = incVol;
                    }

                    if (runUntilCondition != null) {
                        if (runUntilCondition.IsConditionMet()) {
                            loopingDone = true;
                            if (source != null) {
                                if (fading)
                                    isFadingOut = true;
                                else
                                    source.Stop();
                            }
                        }
                    } else {
                        loopTimer += Time.deltaTime;
                        if (loopTimer >= loopingTime) {
                            loopingDone = true;
                            if (source != null) {
                                if (fading)
                                    isFadingOut = true;
                                else
                                    source.Stop();
                            }
                        }
                    }
                } else if (fading && source != null) {
                    // Volume follows the playback position. For example, with volume 1, fadeTime 1
                    // and a 5 s clip, volume is 0.5 at 0.5 s and 0.4 when 0.4 s remain.
                    float remaining = source.clip.length - source.time;
                    
                    if (remaining < fadeTime) {
                        float remainingFade = Mathf.Clamp01(remaining/fadeTime);
                        float fadedVolume = volume * remainingFade;
                        source.volume = fadedVolume; 
                    } else {
                        float fadeIn = Mathf.Clamp01(source.time/fadeTime);
                        float fadedInVolume = volume * fadeIn;
                        source.volume = fadedInVolume;
                    }
                }
            } else {
                // Fades out at the same rate as the fade-in. At zero it stops the source and
                // clears isFadingOut.
                float soundPerTime = volume / fadeTime;
                float decVol = Mathf.MoveTowards(source.volume, 0.0f, soundPerTime * Time.deltaTime);
                if (decVol > 0.0f) {
                    source.volume = decVol;
                } else {
                    source.volume = 0.0f;
                    source.Stop();
                    isFadingOut = false;
                }
            }
        }
    }
    
    public override bool IsActionDone() 
    {
        // Not done before the clip starts or while a timed loop is still running.
        if (!playedSound || !loopingDone)
            return false;

        // Non-blocking and looping sounds are done as soon as the conditions above hold.
        if (!blockUntilFinished || looping)
            return true;

        if (source != null) 
        {
            // Also covers a fade-out, since the source only stops once the volume reaches zero.
            return !source.isPlaying;
        }
        else //This is an emergency alternative for when we still need to wait on the hack
        {
            // Time.time is compared against the start time plus clip.length recorded in
            // ExecuteAction.
            return Time.time >= finishedSoundAtTime;
        }
    }

    public override void DeinitializeAction(bool reset = false)
    {
        if (source != null) {
            // Stops any looping sound that reported done earlier.
            source.Stop();
        }
        
        loopTimer = 0;
        playedSound = false;
        loopingDone = false;
        isFadingOut = false;

        base.DeinitializeAction(reset);
    }
}
