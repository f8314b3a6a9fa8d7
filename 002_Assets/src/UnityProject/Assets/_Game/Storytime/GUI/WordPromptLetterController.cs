/*
 * Drives one letter slot of a word prompt: its empty or full sprite and glyph, a scale ease toward
 * a desired scale, a repeating letter sound, a timed prompting state and particle effects. Until
 * SetLetter loads the sprites and sound for a character, SetFull and SetEmpty do nothing because
 * their sprites are null. ScaleUp, ScaleDown and SetPromptingState only change desiredScale, and
 * Update eases the transform toward it. A tap plays the letter sound and, when complete-on-touch
 * is on, offers the letter to the active word.
 */
using UnityEngine;

public class WordPromptLetterController : MonoBehaviour {

	private const string AnalyticLetterTouch = "Nemies:Word:GUI";


		/// <summary>
		/// Stays notset until SetLetter finds all three sprites; SetFull and SetEmpty then move it
		/// between empty and full.
		/// </summary>
		public enum SpriteState { notset, empty, full };

		public SpriteRenderer spriteRenderer;
		public SpriteRenderer letterRenderer;
		public BoxCollider hitbox;
        public AudioSource letterAudioSource;
		public ParticleSystem promptEffect;
		public ParticleSystem completionEffectLetter;
		public ParticleSystem completionEffectWord;
		public AudioClip slotCompleteSound;


		private int letterSlotIndex;
		private char letter = 'A';

		private Sprite emptySprite;
		private Sprite fullSprite;
		private Sprite letterSprite;
        private bool playLetterSound = false;
        private bool pauseLetterSound = false;
        private float letterSoundTimer = 0f;
        private float letterSoundRepeatTimer = 0f; // repeat letter every 5sec.
        private float letterSoundPauseTimer = 0f;

		private bool letterGlyphVisibleAfterCompleted = false;
		private bool isPrompting = false;
		private float promptTimer = 0f;
		private bool completeOnTouch = false;
		

		public SpriteState state = SpriteState.notset;
		private float startTime;
		private float elapsedTime;

		/// <summary>
		/// While true, Update keeps lerping from the captured currentScale. It is cleared only
		/// after an ease has run past maxTime, and the next mismatch then captures a new start
		/// scale and time.
		/// </summary>
		private bool scalingInProgress = true;
		public Vector3 originalScale = Vector3.one;
		private Vector3 currentScale = Vector3.one;
		private Vector3 desiredScale = Vector3.one;

		private Vector3 highlightScale = Vector3.one;
		private Vector3 promptingScale = Vector3.one;
		public float highlightScaleModifier = 1.1f;
		public float promptingScaleModifier = 1.2f;

        private float letterSoundTime = 1f; // length of letter sound
        // Auto repeat letter sound if touch is not made.
        private float letterSoundRepeatDelay = 5.0f; // time between letter repeats
        private float letterSoundPauseDelay = 3.0f; // time before we just go dead silent. Don't spam the player with our words


        private bool letterGlyphVisibleBeforeCompleted = true;
		
		/// <summary>
		/// Length in seconds of each scale ease; at 60 fps, 0.05 s is about three frames.
		/// </summary>
		private float maxTime = 0.05f;

		// Use this for initialization
		void Start () {
			// The derived scales are fixed here from originalScale. With the default modifiers, a
			// unit scale highlights to 1.1 and prompts to 1.2. Changing the modifiers after Start
			// has no effect.
			transform.localScale = originalScale;
			desiredScale = originalScale;
			highlightScale = originalScale * highlightScaleModifier;
			promptingScale = originalScale * promptingScaleModifier;
		}
		
		// Update is called once per frame
		void Update () {
		if (transform.localScale != desiredScale) {
			if (!scalingInProgress) {
				scalingInProgress = true;
				currentScale = this.transform.localScale;
				startTime = Time.time;
			}
			// The ease lerps from the captured currentScale to desiredScale over maxTime. The
			// frame that passes maxTime lands exactly on desiredScale because the alpha is clamped
			// to 1.
			if (elapsedTime <= maxTime) {
				elapsedTime = (Time.time - startTime);
				float currentAlpha = elapsedTime/maxTime;
				currentAlpha = Mathf.Clamp01(currentAlpha);
				transform.localScale = Vector3.Lerp (currentScale, desiredScale, currentAlpha);
			} else {
				// Reached on a frame after an ease passed maxTime while the scale still differs,
				// for example when desiredScale has changed since. It resets the timer, so the
				// next frame captures a fresh start scale and time.
				elapsedTime = 0;
				scalingInProgress = false;
			}
		}

            // Plays the clip every letterSoundTime seconds until letterSoundPauseDelay is reached,
            // then stays silent for letterSoundRepeatDelay seconds. With 1, 3 and 5 s, it plays at
            // 1, 2 and 3 s, is silent until about 8 s, and then repeats the cycle.
            if (playLetterSound) 
            {
                if (!pauseLetterSound) // playing letter sound
                {
                    letterSoundPauseTimer += Time.deltaTime;
                    letterSoundTimer += Time.deltaTime;
                    if (letterSoundTimer >= letterSoundTime) // sound complete, reset sound timer
                    {
                        // Subtracting instead of zeroing keeps the frame overshoot, so the
                        // interval does not drift.
                        letterSoundTimer = letterSoundTimer - letterSoundTime; // reset sound timer
                        letterAudioSource.Play();
                    }
                    if (letterSoundPauseTimer >= letterSoundPauseDelay) // pause delay reached, go silent
                    {
                        pauseLetterSound = true;
                        letterSoundPauseTimer = letterSoundPauseTimer - letterSoundPauseDelay; // reset pause timer
                    }
                    
                }
                
                else // waiing for letter sound to replay.
                {
                    letterSoundRepeatTimer += Time.deltaTime;
                    if (letterSoundRepeatTimer >= letterSoundRepeatDelay)
                    {
                        letterSoundRepeatTimer = 0;
                        pauseLetterSound = false;
                    }
                }
            }
			
			// The prompt ends by itself when promptTimer runs out; a promptTime of zero or less
			// ends it on the next frame.
			if(isPrompting) {
				promptTimer -= Time.deltaTime;
				if (promptTimer <= 0f) {
					SetPromptingState(false, 0f);
				}
			}
		}

		public void ScaleUp(){
				desiredScale = highlightScale;
		}

		public void ScaleDown(){
				desiredScale = originalScale; //for scale
		}

		#region Placeholder Functions
		public char GetLetter()
		{
			return letter;
		}

		public SpriteState GetState(){
			return state;
		}
		#endregion

		void OnTouch(TouchEvent ev)
		{
			if (ev.tap) {
				// WARNING!
				// This is the letter text with touch and highlight disabled
				// this is a debug workaround to use this prefab as a word pronounce-er 
				// insert the prefab in a scene with no WordPromptObject instance
				if(letterAudioSource != null && !letterAudioSource.isPlaying)
					letterAudioSource.Play();

				// normal usage with WordPrompt in scene
				if (completeOnTouch) {
					// Guesses go to the word that WordPromptStoryAction marks as active; with none
					// active, the tap only plays the sound.
					StoryActionArea.StageWord word = (WordPromptStoryAction.ActiveWord);
					if (word != null) {
						if (word.GuessLetter(letter, letterSlotIndex)) {
							SetFull();
							CompleteLetterEffect();
							if(slotCompleteSound != null)
								GlobalCustomSound.Play2DClip(slotCompleteSound,Vector3.zero,1f,"global");
						}
					}
				} 
			}
		}
		public void SetLetter(char newLetter, int letterIndex, bool hideGlyphBeforeCompleted = false)
		{
			letter = newLetter;
			letterSlotIndex = letterIndex;

			GetSprite.Letter letterSprites = GetSprite.getSprite.GetLetterInfo(letter);
			emptySprite = letterSprites.spriteEmpty;
			fullSprite = letterSprites.spriteFull;
			letterSprite = letterSprites.spriteLetter;
			letterAudioSource.clip = letterSprites.letterSound;
		
			// The glyph shows before completion only if the letter data allows it and the caller
			// did not ask to hide it.
			letterGlyphVisibleBeforeCompleted = letterSprites.showLetterGlyphWhenNotComplete && !hideGlyphBeforeCompleted;
			letterGlyphVisibleAfterCompleted = letterSprites.showLetterGlyphWhenComplete;
		
			// If any of the three sprites is missing, the state and renderers stay as they were
			// and only an error is logged; the audio clip has already been replaced.
			if (emptySprite != null && fullSprite != null && letterSprite != null) {
				spriteRenderer.sprite = emptySprite;
				letterRenderer.sprite = letterSprite;
				letterRenderer.enabled = letterGlyphVisibleBeforeCompleted;
				state = SpriteState.empty;
			} else {
				Debug.LogError("Unknown letter used for word prompt: " + letter, this);
			}


		}

		public bool CheckLetter(char newLetter){
			letter = newLetter;

			Sprite sprite = GetSprite.getSprite.GetLetter (letter);
			if (sprite) {
				return true;
			} else {
				Debug.LogError ("Unknown letter used for word prompt: " + letter, this);
				return false;
			}
		}

		public void SetPromptingState(bool prompting, float promptTime) {
			// Repeat calls with the same value are ignored, so prompting again does not restart
			// the timer or the effect.
			if (prompting == isPrompting) {
				return;
			}
			
			if (prompting) {
				isPrompting = true;
				promptEffect.Play(true);
				desiredScale = promptingScale;
				promptTimer = promptTime;
			} else {
				isPrompting = false;
				promptEffect.Stop(true);
				desiredScale = originalScale;
				promptTimer = 0f;
			}
		}

		public void SetCompleteOnTouch(bool state) {
			completeOnTouch = state;
		}

        public void PlayLetterSound() // called through word prompt, to play sound when GUI letter is activated.
        {
                 letterAudioSource.Play();   
        }

		public void SetMaterial(Material material){
			spriteRenderer.sharedMaterial = material;
		}

		public void SetFull(){
			if (fullSprite != null) {
				spriteRenderer.sprite = fullSprite;
				letterRenderer.enabled = letterGlyphVisibleAfterCompleted;
				state = SpriteState.full;
			}
		}

		public void SetEmpty(){
			if (emptySprite != null) {
				spriteRenderer.sprite = emptySprite;
				letterRenderer.enabled = letterGlyphVisibleBeforeCompleted;
				state = SpriteState.empty;
			}
		}

		public void SwapSprite()
		{
			if (state == SpriteState.empty){
				SetFull();
			}
			else if (state == SpriteState.full) {
				SetEmpty ();
			}
		}

		public void CompleteLetterEffect(){
			if (completionEffectLetter != null) {
				completionEffectLetter.Play ();
            }
		}

		public void CompleteWordEffect(){
			if (completionEffectWord != null) {
				completionEffectWord.Play();
			}
		}

		public void StopParticles(){
			if (promptEffect != null) {
				promptEffect.Stop();
			}

			if (completionEffectWord != null) {
				completionEffectWord.Stop();
			}

			if (completionEffectLetter != null) {
				completionEffectLetter.Stop();
			}
		}
		
}
