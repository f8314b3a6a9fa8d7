/*
 * Shows a localized narration line through StoryTextController, with optional narrator audio,
 * timed word-by-word highlighting and optional hiding after a set time. ExecuteAction builds the
 * text from the current character name and the static story parameters, which SetStoryParameter
 * fills and every instance shares. It then starts the clip queue. While the action is active,
 * Update steps the clip queue and the highlight schedule each frame, and it also runs the hide
 * timer. IsActionDone waits until the hide timer, every highlight step and every queued clip have
 * finished. RepeatNarrator restarts highlighting and audio after the action has already run.
 */
using UnityEngine;

public class DisplayTextStoryAction : StoryAction
{
    /// <summary>
    /// Size of the shared parameter array, so valid indices are 0 to 4. When the text is formatted,
    /// each parameter moves up one position because position 0 holds the character name.
    /// </summary>
    private const int StoryParameterCount = 5;
    private const string SoundGroupName = "narrator";

    /// <summary>
    /// CurrentCharacter compares against the active character's type name. Each ParamX and
    /// ParamXCharacter pair reads the same story parameter slot (0, 1 or 2), so only the first
    /// three slots can select audio.
    /// </summary>
    public enum ParameterType
    {
        CurrentCharacter = 0,
        ParamOne,
        ParamOneCharacter,
        ParamTwo,
        ParamTwoCharacter,
        ParamThree,
        ParamThreeCharacter,
    }

    [System.Serializable]
    public class ParameterAudio
    {
        [Tooltip("The parameter to compare.")]
        public ParameterType paramType;
        [Tooltip("The string to compare with.")]
        public string typeString;
        [Tooltip("At what index the audio clip is inserted at.")]
        public int insertAtIndex;
        [Tooltip("The audio clip to insert.")]
        public AudioClip audioClip;
        [Tooltip("The time before this clip.")]
        public float timeBeforeClip;
    }

    // If will stop being displayed after a period of time.
    [Tooltip("If the text will stop being displayed after a period of time.")]
    public bool useTimer;

    //A list of strings passed in as parameters
    private static string[] storyParameters = new string[StoryParameterCount];

    // The localization text ID.
    [Tooltip("The localization text ID.")]
    public string textID = string.Empty;
    // Localized text displayed in the story.
    private string text = string.Empty;

    // The time the text will be displayed for, if enabled.
    [Tooltip("The time the text will be displayed for, if enabled.")]
    public float textDisplayTime = 3f;
    // Time that has passed since the story action was executed.
    private float textDisplayTimer = 0.0f;
    // If the action is running the timer to hide the text.
    private bool runningTimer = false;


    // Word in the sentence to highlight.
    [Tooltip("")]
    public int keywordIndex = -1;
    // Time between each word being highlighted.
    [Tooltip("")]
    public float[] HighlightTimes;
    // Time since the last word was highlighted.
    private float highlightTimer = 0f;
    // Current word highlighting.
    private int highlightIndex = 0;


    // The narrative audio voice clips.
    [Tooltip("The narrative audio voice clips.")]
    public AudioClip[] narrativeVoice;
    // The time inbetween clips for the narrative voices.
    [Tooltip("The time inbetween clips for the narrative voices.")]
    public float[] timeBetweenClips;

    //Insert audio clips by string.
    [Tooltip("Parameter clips, for special cases.")]
    public ParameterAudio[] parameterClips;

    /// <summary>
    /// playingClips and playingPauseTimes form the narrator queue; a pause entry is the wait before
    /// the clip at the same index.
    /// </summary>
    private AudioClip[] playingClips;
    private float[] playingPauseTimes;
    /// <summary>
    /// -1 means no queue is running, and IsActionDone waits for this value.
    /// </summary>
    private int playingClipIndex = -1;
    private float playingTimer = 0f;
    /// <summary>
    /// Sound group passed to playback: the narrator group by default, or whatever group
    /// RepeatNarrator was given.
    /// </summary>
    private string playingSoundGroup = null;

    [Tooltip("If the text moves down when there is no word prompt.")]
    public bool moveDownWhenNoPrompt;
    [Tooltip("If the text moves up when there is a word prompt.")]
    public bool moveUpWhenPrompt;
    [Tooltip("The movement time for moving up and down.")]
    public float moveAnimTime = 1f;

    public override Color SchemeColor
    {
        get
        {
            return new Color(0.3f, 0.5f, 1f);
        }
    }

    /// <summary>
    /// Returns an empty string when there is no active character, so the text still formats.
    /// </summary>
    private string GetCurrentCharacterName() {
        var currentPlayer = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (currentPlayer == null) {
            return string.Empty;
        }
        return ToyHelper.GetCharacterName (currentPlayer.characterType);
    }

    public override void InitializeAction(bool repeated)
    {
        highlightIndex = 0;
        highlightTimer = 0f;

        playingClipIndex = -1;
        playingClips = null;
        playingPauseTimes = null;
        playingTimer = 0f;

        textDisplayTimer = 0f;
        runningTimer = false;
    }

    //Get list of audio clips with parameter clips inserted at required indexes.
    private AudioClip[] GetAudioClips(out float[] pauseTimes)
    {
        // If no parameter clips exist, the inspector pause array is returned as is, even if it is
        // shorter than the clip list; Update treats missing entries as zero.
        pauseTimes = timeBetweenClips;
        return GetAudioClipsWithParam(narrativeVoice, ref pauseTimes);
    }

    private AudioClip[] GetAudioClipsWithParam(AudioClip[] clips, ref float[] pauseTimes)
    {
        if (parameterClips == null || parameterClips.Length == 0) {
            return clips;
        }

        // With no active character the default enum value is compared instead.
        Toys.ToyType currentToyType = default(Toys.ToyType);
        var currentPlayer = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        if (currentPlayer != null) {
            currentToyType = currentPlayer.characterType;
        }

        var clipList = new System.Collections.Generic.List<AudioClip>(clips);
        var pauseTimeList = new System.Collections.Generic.List<float>(pauseTimes);
        // Pads the pauses to one per clip so later inserts keep clips and pauses aligned, e.g. 3
        // clips with 1 pause become pauses [p0, 0, 0].
        while (pauseTimeList.Count < clipList.Count) {
            pauseTimeList.Add(0f);
        }

        // Entries apply in array order, and each insert shifts later positions. For example, clips
        // [A, B] with X inserted at 0 give [X, A, B]; a second entry inserting Y at 1 then gives
        // [X, Y, A, B].
        foreach (var param in parameterClips) {
            switch (param.paramType) {
                case ParameterType.CurrentCharacter:
                    // Case-sensitive match against the enum name, unlike story parameters, which
                    // are compared ignoring case.
                    if (param.typeString == currentToyType.ToString()) {
                        // An index at or past the end appends the clip instead of inserting it.
                        if (param.insertAtIndex >= clipList.Count) {
                            clipList.Add(param.audioClip);
                            pauseTimeList.Add(param.timeBeforeClip);
                        } else {
                            clipList.Insert(param.insertAtIndex, param.audioClip);
                            pauseTimeList.Insert(param.insertAtIndex, param.timeBeforeClip);
                        }
                    }
                    break;

                case ParameterType.ParamOne:
                case ParameterType.ParamOneCharacter:
                GetParameterAudioClips(0, param, clipList, pauseTimeList);
                    break;

                case ParameterType.ParamTwo:
                case ParameterType.ParamTwoCharacter:
                GetParameterAudioClips(1, param, clipList, pauseTimeList);
                    break;
                case ParameterType.ParamThree:
                case ParameterType.ParamThreeCharacter:
                GetParameterAudioClips(2, param, clipList, pauseTimeList);
                    break;
            }
        }

        pauseTimes = pauseTimeList.ToArray();
        return clipList.ToArray();
    }

    private void GetParameterAudioClips(int index, ParameterAudio paramAudio, System.Collections.Generic.List<AudioClip> clipList, System.Collections.Generic.List<float> pauseTimeList) {
        string story = GetStoryParameter(index);
        // A slot that was never set returns null and never matches; the text comparison ignores
        // case because both sides are upper-cased.
        if (story != null && paramAudio.typeString.ToUpper() == story.ToUpper()) {
            if (paramAudio.insertAtIndex >= clipList.Count) {
                clipList.Add(paramAudio.audioClip);
                pauseTimeList.Add(paramAudio.timeBeforeClip);
            } else {
                clipList.Insert(paramAudio.insertAtIndex, paramAudio.audioClip);
                pauseTimeList.Insert(paramAudio.insertAtIndex, paramAudio.timeBeforeClip);
            }
        }
    }

    public override void ExecuteAction()
    {
        string character = GetCurrentCharacterName ();
        // Position 0 holds the character name and positions 1 to 5 hold the story parameters,
        // passed in that order to Localization.LT.
        var parameters = new object[storyParameters.Length + 1];
        parameters [0] = character;
        for (int i = 0; i < storyParameters.Length; i++) {
            parameters [i + 1] = storyParameters [i];
        }
        text = Localization.LT(textID, false, parameters);

        StoryTextController.instance.SetActiveTextStory(this);
        StoryTextController.instance.SetText(text);
        StoryTextController.instance.SetWordPromptMoving(moveDownWhenNoPrompt, moveUpWhenPrompt, moveAnimTime);

        if (keywordIndex != -1) {
            // Set provided bold word in sentence to red
            StoryTextController.instance.HighlightIndex(keywordIndex, true);
        }

        StoryTextController.instance.ShowAll();

        textDisplayTimer = 0f; //Prevent text hiding right away.
        if (GameSettings.UseNarrativeVoice) {
            //Stop any active narrator sounds.
            SoundGroup.StopGroup(SoundGroupName);
            
            // Rebuilt on every execute, so inserted clips reflect the character and parameters at
            // this moment.
            playingClips = GetAudioClips(out playingPauseTimes);

            //Start looping thru audio clips.
            playingClipIndex = 0;
            playingTimer = 0f;
            playingSoundGroup = SoundGroupName;
        }

        if (useTimer) {
            runningTimer = true;
        }
    }

    private void Update()
    {
        if (ActionActive) {
            if (playingClipIndex >= 0 && playingClips != null) {
                if (playingClipIndex < playingClips.Length) {
                    //Play the current clip with required paused before.
                    float pauseTime = playingPauseTimes != null && playingClipIndex < playingPauseTimes.Length ? playingPauseTimes[playingClipIndex] : 0f;
                    // The timer counts up from the negative value left by the previous clip, so
                    // each pause starts after that clip has finished.
                    playingTimer += Time.deltaTime;
                    if (playingTimer >= pauseTime) {
                        var clip = playingClips[playingClipIndex];
                        if (clip != null) {
                            GlobalCustomSound.Play2DClip(clip, Vector3.zero, GameSettings.NarrativeVoiceVolume, playingSoundGroup);
                            // Example: a 2.5 s clip followed by a 0.5 s pause starts the next clip
                            // 3 s after this one.
                            playingTimer = -clip.length; //Clip length subtracted separately.
                        } else {
                            // A null clip plays nothing, so the next pause counts from now.
                            playingTimer = 0f;
                        }

                        playingClipIndex++;
                    }
                } else {
                    //Tracked all clips, end.
                    playingClips = null;
                    playingPauseTimes = null;
                    // Resetting to -1 lets IsActionDone finish.
                    playingClipIndex = -1;
                    playingTimer = 0f;
                    playingSoundGroup = null;
                }
            }

            // Highlight every word in the storyor if already highlighted, change back to white.
            if (highlightIndex <= HighlightTimes.Length) {
                // Highlighting runs HighlightTimes.Length + 1 steps. Each step waits its own time
                // and colors its word, and an extra last step waits 0.4 s and reverts the last
                // word. Example: with times [0.5, 0.3], word 0 is colored at 0.5 s, word 1 at 0.8
                // s, and word 1 is reverted at 1.2 s; highlightIndex then reaches 3 and
                // highlighting stops.
                highlightTimer += Time.deltaTime;

                float testTime = 0.4f;
                if (highlightIndex < HighlightTimes.Length) {
                    testTime = HighlightTimes[highlightIndex];
                }

                if (highlightTimer > testTime) {

                    if (highlightIndex < HighlightTimes.Length) {
                        StoryTextController.instance.ColorWordIndex(highlightIndex);
                    } 
                    if (highlightIndex == HighlightTimes.Length) {
                        StoryTextController.instance.RevertColorIndex(HighlightTimes.Length - 1);
                    }

                    // The sparkle plays on the step whose index equals keywordIndex; the default
                    // -1 never matches.
                    if (highlightIndex == keywordIndex) {
                        StoryTextController.instance.PlaySparkels(keywordIndex);
                    }

                    highlightIndex += 1;
                    highlightTimer = 0f;
                }
            }
        }

        // Hide the text after a specified length of time
        if (useTimer && runningTimer) {
            // Runs even when the action is not active, so the text can still be hidden on time.
            textDisplayTimer += Time.deltaTime;

            if (textDisplayTimer >= textDisplayTime) {
                runningTimer = false;

                // Hiding does not end the action on its own; IsActionDone still waits for
                // highlighting and audio.
                StoryTextController.instance.HideAll();
            }
        }
    }

    public override bool IsActionDone()
    {
        if (useTimer && runningTimer) {
            return false;
        }
        //Also wait until all narrator clips have played.
        if (highlightIndex <= HighlightTimes.Length || playingClipIndex != -1) {
            return false;
        }
        return ActionWasExecuted; 
    }

    public override void DeinitializeAction(bool reset)
    {
        StoryTextController.instance.HighlightIndex(keywordIndex, false);
        StoryTextController.instance.HideAll();
        // Clearing the flag stops Update from calling HideAll later, after this action is
        // deinitialized.
        runningTimer = false;
        base.DeinitializeAction(reset);
    }

    //Repeat the narrator audio clips if already played.
    public void RepeatNarrator(string soundGroup = null)
    {
        highlightTimer = 0f;
        highlightIndex = 0;
        // Setting ActionActive resumes Update's highlight and audio steps. The hide timer is not
        // restarted, and with narrative voice off only the highlighting reruns.
        ActionActive = true;

        if (GameSettings.UseNarrativeVoice) {
            SoundGroup.StopGroup(SoundGroupName);

            playingClips = GetAudioClips(out playingPauseTimes);

            playingClipIndex = 0;
            playingTimer = 0f;
            // The narrator group is always stopped first, even when a different group is supplied
            // for playback.
            playingSoundGroup = soundGroup != null ? soundGroup : SoundGroupName;
        }
    }

    /// <summary>
    /// Shared by all instances; returns null for an index out of range or a slot that was never
    /// set.
    /// </summary>
    public static string GetStoryParameter(int index) {
        if (index >= 0 && index < storyParameters.Length) {
            return storyParameters[index];
        }
        return null;
    }

    /// <summary>
    /// Because the array is static, values stay in place for every later action until they are
    /// overwritten.
    /// </summary>
    public static void SetStoryParameter(int index, string paramText) {
        if (index >= 0 && index < storyParameters.Length) {
            storyParameters[index] = paramText;
        } else {
            Debug.LogError("Failed to set story parameter, index out of range: " + index);
        }
    }
}
