/*
 * Runs one word-spelling prompt. It builds the word at initialization, then on execution shows it
 * and enables the area's letter spawners. Each frame it tracks finished letters and existing
 * nemies, spells unfinished letters aloud on a timer, and offers the continue button once all
 * nemies are found and ready. On completion it plays an effect and then a timed, highlighted audio
 * clip sequence that IsActionDone can wait for. The static ActiveWordPrompt points at the
 * executing prompt; it is set in ExecuteAction and cleared on completion or deinitialization.
 */
using UnityEngine;
using System.Collections.Generic;

// A story action that prompts the player to complete a word. Spawns
// associated nemies to complete each letter of a word. Optionally the word
// can be completed with this action.
public class WordPromptStoryAction : StoryAction
{
    private const string SoundGroupName = "letters";

    public enum AudioType
    {
        letter,
        word,
        effect,
    }

    [System.Serializable]
    public class AudioSettings
    {
        [Tooltip("The audio clip.")]
        public AudioClip clip;
        [Tooltip("The type of clip.")]
        public AudioType clipType = AudioType.letter;
        [Tooltip("The highlight index for prompted word.")]
        public int index;
    }
    
    [Tooltip("The localization word ID.")]
    public string wordID = string.Empty;
    [Tooltip("If letters can be completed on GUI touch.")]
    public bool completeOnGuiTouch = false;
    [Tooltip("If glyphs are hidden before the letters have been completed.")]
    public bool hideGlyhpsBeforeCompleted = false;
    
    [Space(5)]
    [Tooltip("If this action has to wait for all the audio to finish for it to complete.")]
    public bool blockForAudio = true;
    [Tooltip("The pause before the first audio clip.")]
    public float firstClipPause = 0.5f;
    [Tooltip("The pause between each audio clip.")]
    public float pauseBetweenClips = 0.4f;
    [Tooltip("The audio settings for this prompt.")]
    public AudioSettings[] audioSettings;
    [Tooltip("If the active display text narrator will speak at the end of this prompt.")]
    public bool endWithTextAudio = true;

    /// <summary>
    /// Index into audioSettings of the clip playing now; -1 means the sequence has not started, and
    /// a value at or past the array length means it has finished.
    /// </summary>
    private int currentAudioClip = -1;
    private float nextAudioClip;

    [Space(5)]
    [Tooltip("The time it takes to spell each letter.")]
    public float spelledTimeBetweenLetter = 1f;
    [Tooltip("The time to wait inbetween spelling repeats of the word.")]
    public float spelledTimeBetweenRepeat = 4f;
    // Increases the story progress by one when completing this prompt.
    [Tooltip("Increases the story progress by one when completing this prompt.")]
    public bool increaseStoryProgress = false;
    
    // Internal state.
    private bool playedCompletionEffect = false;
    private bool hasPlayedEndTextAudio = false;
    private bool wordIsComplete = false;

    /// <summary>
    /// Set by CatchAllLetters; while set, every frame acts like an auto-catch request and the
    /// continue button stays hidden.
    /// </summary>
    private bool autoCatchAllNemies = false;
    private bool allNemiesFound = false;
    /// <summary>
    /// One-shot request from outside: it is honoured on the next active Update and cleared at the
    /// end of that frame.
    /// </summary>
    private bool autoCatchOne = false;

    private const float promptSoundTime = 10f;
    private bool allowCompletingNemies = false;

    /// <summary>
    /// Built by InitializeAction and read by ExecuteAction, Update and the spawner calls, so
    /// initialization must come first.
    /// </summary>
    private StoryActionArea.StageWord word;
    /// <summary>
    /// Finished-letter count seen on an earlier frame; ExecuteAction zeroes it so the
    /// stop-prompting pass reruns when the count next changes.
    /// </summary>
    private int lastCompletedLetterCount;
    
    /// <summary>
    /// Position of the next letter to spell aloud, and seconds until it is spelled.
    /// </summary>
    private int spelledLetterIndex;
    private float spelledLetterTimer;
    
    // Active word story action.
    public static WordPromptStoryAction ActiveWordPrompt { get; private set; }
    /// <summary>
    /// Null when no prompt is executing, so callers need no separate check.
    /// </summary>
    public static StoryActionArea.StageWord ActiveWord
    {
        get
        {
            WordPromptStoryAction actionObject = ActiveWordPrompt;
            return actionObject != null ? actionObject.word : null;
        }
    }
    public static bool IsAnyActive { get { return ActiveWordPrompt != null; } }
    
    // Track how many attempts was miss casted.
    private int failedAttempts = 0;
    public int FailedAttempts
    {
        get { return failedAttempts; }
        set { failedAttempts = value; }
    }

    public bool AllowCompletion
    {
        get { return allowCompletingNemies; }
    }
    public bool AllowDragCompletion { get { return true; } }
    
    public bool AutoCatchOne
    {
        get { return autoCatchOne; }
        set { autoCatchOne = value; }
    }
    
    public StoryActionArea.StageWord Word { get { return word; } }
    
    public override Color SchemeColor { get { return Color.cyan; } }

    //
    // Functions
    //

    public override void InitializeAction(bool repeated)
    {
        // A wordID starting with '*' is used literally without the star, so "*CAT" gives CAT; any
        // other ID, including an empty one, is passed to Localization.LT.
        bool append = wordID.Length == 0 || wordID[0] != '*';
        string word = append ? Localization.LT(wordID) : wordID.Substring(1);
        this.word = new StoryActionArea.StageWord(word);

        wordIsComplete = false;
        currentAudioClip = -1;
        playedCompletionEffect = false;
        hasPlayedEndTextAudio = false;

        autoCatchAllNemies = false;

        allNemiesFound = false;

        failedAttempts = 0;

        spelledLetterIndex = 0;
        // The first letter is spelled one letter interval after the action becomes active.
        spelledLetterTimer = spelledTimeBetweenLetter;
    }
    
    private void Update()
    {
        if (ActionActive)
        {
            if (!wordIsComplete)
            {
                // Either a one-shot request or CatchAllLetters makes this frame try to catch a
                // nemie for the player.
                bool forceCatchAction = autoCatchOne;
                forceCatchAction |= autoCatchAllNemies && !wordIsComplete;
                
                WordPromptController wordGui = WordPromptController.instance;

                int notFoundIndex;
                // These checks run first each frame. AllFoundNemiesReady also refreshes
                // foundWordNemies and its count, which the letter-hiding block and both
                // HasNemieSpawned overloads read later in this frame.
                allNemiesFound = FoundAllNemies(out notFoundIndex);
                allowCompletingNemies = allNemiesFound;
                
                int notReadyIndex;
                bool allReady = AllFoundNemiesReady(out notReadyIndex);

                // See if we can allow to finish the word.
                if (allNemiesFound && allReady && !autoCatchAllNemies)
                {
                    // The continue arrow is offered only when every nemie is found and ready and
                    // the player is not being carried through by CatchAllLetters.
                    AreaControlsGUIController.instance.continueButton = true;
                    AreaControlsGUIController.instance.pulsateRightArrow = true;
                }
                else
                {
                    AreaControlsGUIController.instance.continueButton = false;
                    AreaControlsGUIController.instance.pulsateRightArrow = false;
                }
                
                // Update number of letters finished.
                List<char> finishedLetters = word.FinishedLetters;
                // Runs only when the finished-letter count changes, stopping the area's prompting
                // for each finished letter whose occurrences are all completed or covered by live
                // nemies.
                if (finishedLetters.Count != lastCompletedLetterCount)
                {
                    lastCompletedLetterCount = finishedLetters.Count;
                    for (int i = 0; i < finishedLetters.Count; i++)
                    {
                        if (HasNemieSpawned(finishedLetters[i]))
                        {
                            parentActionArea.StopPromptingForLetter(finishedLetters[i]);
                        }
                    }
                }

                // Update hiding letters if not all nemies were found.
                if (foundWordNemies != null && foundNemieCount != lastFoundNemieCount)
                {
                    // Same stop-prompting pass, triggered instead by a change in the number of
                    // found nemies counted this frame.
                    lastFoundNemieCount = foundNemieCount;
                    for (int  i = 0; i < foundWordNemies.Length; i++)
                    {
                        if (foundWordNemies[i] != null)
                        {
                            char letter = char.ToUpper(foundWordNemies[i].nemieCharacter[0]);
                            if (HasNemieSpawned(letter))
                            {
                                parentActionArea.StopPromptingForLetter(letter);
                            }
                        }
                    }
                }
                
                // Handle spelling.
                spelledLetterTimer -= Time.deltaTime;
                // When the timer runs out, the index skips letters that are completed or, while
                // some nemies are missing, already have a nemie. The letter it lands on is
                // prompted, then the index moves on to the next eligible letter. With CAT and C
                // completed, A is prompted, the index settles on T and the timer becomes one
                // letter interval. Next time T is prompted, the index runs past the end, resets to
                // A and the timer becomes the repeat interval.
                if (spelledLetterTimer <= 0f)
                {
                    char[] currWord = word.Letters;
                    
                    // Move to first unfinished letter.
                    while (spelledLetterIndex < currWord.Length)
                    {
                        // Only if letter is not finished yet.
                        if (!word.IsLetterCompleted(spelledLetterIndex))
                        {
                            // Only if no nemie has been spawned yet.
                            if (allNemiesFound || !HasNemieSpawned(spelledLetterIndex))
                            {
                                break;
                            }
                        }

                        spelledLetterIndex++;
                    }
                    
                    // Check if we have a letter left to spell.
                    if (spelledLetterIndex < currWord.Length)
                    {
                        // If every letter was skipped, nothing is prompted this round and the
                        // index still moves past the end, so the repeat wait starts.
                        wordGui.PromptIndex(spelledLetterIndex, spelledTimeBetweenLetter);
                    }
                    
                    // Move to next letter.
                    spelledLetterIndex++;
                    
                    // Move to next unfinished letter.
                    while (spelledLetterIndex < currWord.Length)
                    {
                        // Only if letter is not finished yet.
                        if (!word.IsLetterCompleted(spelledLetterIndex))
                        {
                            // Only if no nemie has been spawned yet.
                            if (allNemiesFound || !HasNemieSpawned(spelledLetterIndex))
                            {
                                break;
                            }
                        }
                        
                        spelledLetterIndex++;
                    }
                    
                    // Check if we will repeat the word.
                    if (spelledLetterIndex >= currWord.Length)
                    {
                        spelledLetterTimer = spelledTimeBetweenRepeat;
                        spelledLetterIndex = 0;
                        
                        // Move to next unfinished letter.
                        while (spelledLetterIndex < currWord.Length)
                        {
                            // Only if letter is not finished yet.
                            if (!word.IsLetterCompleted(spelledLetterIndex))
                            {
                                // Only if no nemie has been spawned yet.
                                if (allNemiesFound || !HasNemieSpawned(spelledLetterIndex))
                                {
                                    break;
                                }
                            }
                            
                            spelledLetterIndex++;
                        }
                    }
                    else
                    {
                        spelledLetterTimer = spelledTimeBetweenLetter;
                    }
                }

                // Auto catch a nemie?
                if (forceCatchAction && ActionWasExecuted)
                {
                    // Starts from the word's progress; when some nemies are missing,
                    // ContainsLetter replaces it with the position of the unfinished letter that
                    // notFoundIndex points at.
                    int letterIndex = word.Progress;
                    if (!allNemiesFound)
                        word.ContainsLetter(word.UnfinishedLetters[notFoundIndex], true, out letterIndex);
                    if (letterIndex < word.Letters.Length)
                    {
                        Nemie nemie = Nemie.GetNemie(word.Letters[letterIndex]);
                        // A found nemie is caught by simulation only when all nemies are found and
                        // ready; otherwise, if all found ones are ready, the spawner's activator
                        // for that letter gets a fake interaction instead.
                        if (nemie != null && allNemiesFound)
                        {
                            if (allReady)
                            {
                                nemie.SimulateCaught(letterIndex);
                            }
                        }
                        else if (allReady && parentActionArea != null)
                        {
                            // Nemie is not spawned, simulate the anvil tapping. Only if we
                            // don't expect any of the nemies to have been
                            // spawned.
                            InteractableActivateCondition cond = parentActionArea.GetSpawnerActivator(word.Letters[letterIndex]);
                            if (cond != null)
                            {
                                cond.FakeInteraction();
                            }
                        }
                    }
                }
                
                // Refresh word completion in case of nemie activating the
                // re-completing (complete to incomplete).
                wordIsComplete = word.IsWordCompleted();
                // Once true, the following frames take the audio branch, so the effect, the static
                // reset and the progress increase happen once per completion.
                if (wordIsComplete)
                {
                    if (!playedCompletionEffect)
                    {
                        playedCompletionEffect = true;
                        WordPromptController.instance.PlayWordCompleteEffect();
                    }
                    
                    if (ActiveWordPrompt == this)
                    {
                        ActiveWordPrompt = null;
                    }

                    // Arms the clip sequence so the first clip plays firstClipPause seconds from
                    // now.
                    currentAudioClip = -1;
                    nextAudioClip = firstClipPause;
                    
                    AreaControlsGUIController.instance.continueButton = false;
                    AreaControlsGUIController.instance.pulsateRightArrow = false;
                    
                    if (increaseStoryProgress)
                    {
                        StorytimeGUIController.instance.ProgressBar.IncreaseValue();
                    }
                }

                // Will have to set this to false to avoid forcing it.
                autoCatchOne = false;
            }
            else
            {
                nextAudioClip -= Time.deltaTime;
                if (nextAudioClip <= 0f)
                {
                    PlayNextClip();
                }
            }
        }
        else if (wordIsComplete && currentAudioClip < audioSettings.Length)
        {
            // Clips still play out after the action stops being active, until every clip in
            // audioSettings has been started.
            nextAudioClip -= Time.deltaTime;
            if (nextAudioClip <= 0f)
            {
                PlayNextClip();
            }
        }
    }

    /// <summary>
    /// Public form of the per-letter check: true when every occurrence of the letter is completed
    /// or matched by a nemie that is not despawning.
    /// </summary>
    public bool HasSpawnedAllNemies(char letter)
    {
        return HasNemieSpawned(letter);
    }
    
    // Letter prompting.

    private bool HasNemieSpawned(int letterIndex)
    {
        // Per-position check: a completed letter counts as covered. Otherwise it needs as many
        // matches as there are occurrences of the letter up to and including this position. For
        // BALL at index 3, with the first L completed and one L nemie found, expect is 2 and
        // matches are 1 + 1, so it returns true.
        if (word.IsLetterCompleted(letterIndex))
            return true;
        
        char[] letters = word.Letters;
        char letter = char.ToUpper(letters[letterIndex]);
        int findAmount = 0;
        int spawnAmount = 0;
        int expectAmount = 1;
        
        // Find letters and count all completed ones.
        for (int i = 0; i < letterIndex; i++)
        {
            if (letters[i] == letter)
            {
                expectAmount++;
                if (word.IsLetterCompleted(i))
                {
                    spawnAmount++;
                }
            }
        }
        
        // Find all nemies.
        for (int i = 0; i < foundWordNemies.Length; i++)
        {
            if (foundWordNemies[i] != null)
            {
                char nemieChar = char.ToUpper(foundWordNemies[i].nemieCharacter[0]);
                if (nemieChar == letter)
                {
                    spawnAmount++;
                }
            }
        }
        
        return (spawnAmount + findAmount) >= expectAmount;
    }
    
    private bool HasNemieSpawned(char letter)
    {
        letter = char.ToUpper(letter);

        char[] letters = word.Letters;
        int spawnAmount = 0;
        int foundAmount = 0;
        // Counts every occurrence in the word: for BALL and 'l', expect is 2, and with no L
        // completed and one live L nemie the total is 1, so the letter is not yet covered.
        int expectAmount = 0;
        
        // Find letters and count all completed ones.
        for (int i = 0; i < letters.Length; i++)
        {
            if (letters[i] == letter)
            {
                expectAmount++;
                if (word.IsLetterCompleted(i))
                {
                    foundAmount++;
                }
            }
        }
        
        // Find all nemies.
        for (int i = 0; i < foundWordNemies.Length; i++)
        {
            if (foundWordNemies[i] != null && !foundWordNemies[i].IsDespawning)
            {
                char nemieChar = char.ToUpper(foundWordNemies[i].nemieCharacter[0]);
                if (nemieChar == letter)
                {
                    spawnAmount++;
                }
            }
        }
        
        return (spawnAmount + foundAmount) >= expectAmount;
    }

    // Nemies.
    
    private bool FoundAllNemies(out int notFoundIndex)
    {
        notFoundIndex = -1;
        // A completed word short-circuits with notFoundIndex left at -1, skipping the lookup.
        if (wordIsComplete)
            return true;
        
        return Nemie.HasAllNemies(word, out notFoundIndex);
    }
    
    private Nemie[] foundWordNemies;
    private int foundNemieCount;
    private int lastFoundNemieCount;
    
    private bool AllFoundNemiesReady(out int notReadyIndex)
    {
        notReadyIndex = -1;
        // Refreshes the shared nemie array on every call. The scan stops at the first nemie that
        // is not ready, so foundNemieCount then covers only entries up to it, and notReadyIndex is
        // that entry's offset added to the word's progress.
        foundWordNemies = Nemie.GetAllNemies(word);
        foundNemieCount = 0;

        bool allReady = true;
        for (int i = 0; i < foundWordNemies.Length; i++)
        {
            if (foundWordNemies[i] != null)
            {
                foundNemieCount++;
                if (!foundWordNemies[i].IsReady)
                {
                    allReady = false;
                    notReadyIndex = word.Progress + i;
                    break;
                }
            }
        }

        return allReady;
    }
    
    // Start / End.

    private void PlayNextClip()
    {
        // Advances first, so the first call after arming plays index 0.
        currentAudioClip++;
        if (currentAudioClip < audioSettings.Length)
        {
            AudioClip clip = audioSettings[currentAudioClip].clip;
            
            // Set highlighting if necessary.
            for (int i = 0; i < audioSettings.Length; i++)
            {
                // Letter clips highlight their configured index, word clips clear all highlighting
                // and effect clips highlight everything.
                if (i == currentAudioClip)
                {
                    clip = audioSettings[i].clip;
                    if (audioSettings[i].clipType == AudioType.letter)
                    {
                        WordPromptController.instance.HighlightIndex(audioSettings[i].index);
                    }
                    else if (audioSettings[i].clipType == AudioType.word)
                    {
                        WordPromptController.instance.ToggleHighlightAll(false);
                    }
                    else if (audioSettings[i].clipType == AudioType.effect)
                    {
                        WordPromptController.instance.ToggleHighlightAll(true);
                    }
                }
            }
            
            // The wait is the clip length plus pauseBetweenClips, except after the last clip: two
            // clips of 1.2 s and 0.8 s with a 0.4 s pause wait 1.6 s, then 0.8 s.
            nextAudioClip = clip.length;

            GlobalCustomSound.Play2DClip(clip, Vector3.zero, 1f, SoundGroupName);
            if (currentAudioClip < audioSettings.Length - 1)
                nextAudioClip += pauseBetweenClips;
        }
        else
        {
            // The call after the last clip's wait removes the word GUI. currentAudioClip now
            // equals the clip count, which ends post-completion playback and lets a blocking
            // IsActionDone finish.
            WordPromptController.instance.RemoveGUI();
        }
    }
    
    public override void ExecuteAction()
    {
        autoCatchAllNemies = false;
        wordIsComplete = false;
        currentAudioClip = -1;
        
        WordPromptController wordGui = WordPromptController.instance;
        if (wordGui != null)
        {
            wordGui.NewWord(word.ToString(), completeOnGuiTouch, hideGlyhpsBeforeCompleted);
        }
        else
        {
            Debug.LogWarning("Failed to find LetterGUI to display word: " + word.ToString());
        }

        // Only one prompt is tracked; a second executing prompt takes over ActiveWordPrompt after
        // the warning.
        if (ActiveWordPrompt != null)
        {
            Debug.LogWarning("More than one word prompt story action is active at the same time!");
        }
        ActiveWordPrompt = this;
        hasPlayedEndTextAudio = false;
        
        failedAttempts = 0;

        // Zeroed so both stop-prompting passes in Update rerun once their counts change.
        lastCompletedLetterCount = 0;
        lastFoundNemieCount = 0;

        parentActionArea.EnableAllNemieSpawners(word.Letters);
    }
    
    public override bool IsActionDone()
    {
        if (wordIsComplete)
        {
            // With blockForAudio the action waits until the clip sequence has finished; without
            // it, completion alone is enough. The narrator repeat is asked for once, on the first
            // call that reports done.
            bool wordDone = !blockForAudio || !(currentAudioClip < audioSettings.Length);
            if (wordDone)
            {
                // Check ending text.
                if (endWithTextAudio && !hasPlayedEndTextAudio)
                {
                    hasPlayedEndTextAudio = true;
                    DisplayTextStoryAction textAction = StoryTextController.instance.GetActiveTextStory();
                    if (textAction != null)
                    {
                        textAction.RepeatNarrator(SoundGroupName);
                    }
                }
            }

            return wordDone;
        }

        return false;
    }
    
    public override void DeinitializeAction(bool reset = false)
    {
        base.DeinitializeAction(reset);
        
        // Only the prompt registered as active removes the GUI and clears the static, so
        // deinitializing a superseded prompt leaves the current one's display alone.
        if (ActiveWordPrompt == this)
        {
            WordPromptController.instance.RemoveGUI();
            ActiveWordPrompt = null;
        }
        
        failedAttempts = 0;

        parentActionArea.DisableAllNemieSpawners(word.Letters);
    }
    
    // Word completion.

    public void CatchAllLetters()
    {
        // Ignored until executed. Afterwards every frame tries an auto-catch until the word
        // completes, and each nemie returned here is marked as dragged.
        if (!ActionWasExecuted) return;
        
        autoCatchAllNemies = true;
        Nemie[] nemies = Nemie.GetNemies(true, false);
        if (nemies != null && nemies.Length > 0)
        {
            foreach (Nemie nemie in nemies)
            {
                nemie.HasBeenDragged = true;
            }
        }
    }
}
