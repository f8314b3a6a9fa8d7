using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Class that should control the word prompt and collision detection for the UI.
/// </summary>
public class WordPromptController : MonoBehaviour {

		public static WordPromptController instance = null;
		public char[] letters;
		private List<WordPromptLetterController> letterControllers;
		public GameObject letterPrefab;
		public bool displayed; // true when displaying the GUI.
		public float letterSeparation;

		private Vector3 originalScale = Vector3.one;
	
		private float totalWidth;

		private Camera guiCam = null;
		private bool isHiding = false; // should the GUI be in the process of hiding, set to false if showGUI is called

		#region Monobehaviour Callbacks
		// Use this for initialization
		void Start () {
		guiCam = GUICamera.Find("UI").camera;
        HideGUI(0f);
		}

		void Awake(){
			if (instance == null) {
				instance = this;
			}
			// Starts inactive until NewWord activates it. originalScale is read here, before the
			// show and hide animations change the scale.
			gameObject.SetActive(false);
			originalScale = transform.localScale;
		}
		
		void OnDestory(){
			if (instance == this) {
				instance = null;
			}
		}

		// Update is called once per frame
		void Update () {
		}
		#endregion

		#region Private Functions
		
		public float GetWidth(){
			return totalWidth;
		}

		public void NewWord(string word, bool completeOnTouch, bool hideGlyphs) //changes the letters
		{
			// Clearing isHiding makes a running HideGUI exit without deactivating the object.
			if (isHiding) isHiding = false;
			gameObject.SetActive(true);

			// notify controller that we have a new prompt
			if (StoryTextController.instance != null)
				StoryTextController.instance.OnWordPromptShown();


			DestroyOldWord ();
			letterControllers = new List<WordPromptLetterController>(word.Length);
			totalWidth = 0f;
			for (int i = 0; i < word.Length; i++) {
				// Characters with no sprite are skipped. Indices in letterControllers can then
				// differ from positions in word, and SetLetter still receives the position in
				// word.
				if (GetSprite.getSprite.LetterExists(word[i])){
					GameObject go = GameObject.Instantiate(letterPrefab, this.transform.position, this.transform.rotation);
					go.transform.parent = this.transform;
					WordPromptLetterController letterController = go.GetComponent<WordPromptLetterController>();
					if (letterController != null) {
						letterControllers.Add(letterController);
						letterController.SetLetter(word[i], i, hideGlyphs);
						letterController.SetCompleteOnTouch(completeOnTouch);
						// totalWidth is the sum of each letter's rendered width plus one
						// letterSeparation per letter.
						totalWidth += go.GetComponent<Renderer>().bounds.size.x + letterSeparation;
					} else {
						Destroy(go);
					}
				}
			}

			// Adjust so that the centers of the letters are centered at the bouding box
			// This is not automatic because the pivot is in the center of each letter, not the left edge.
			if (letterControllers.Count > 0) {
				for (int i=0; i<letterControllers.Count; ++i) {
					Vector3 originalPos = letterControllers[i].transform.localPosition;
					float letterWidth = letterControllers[i].GetComponent<Renderer>().bounds.size.x + letterSeparation;
					// Example: three letters of width 1 each, separation included, give totalWidth
					// 3. Their x offsets are then -1, 0 and 1. The step is letterWidth*i, so
					// spacing assumes the letters share one width.
					Vector3 localPosition = new Vector3(originalPos.x + letterWidth * 0.5f + (letterWidth*i) - (totalWidth * 0.5f), 0, -5);
					letterControllers[i].transform.localPosition = localPosition;
				}
			}

			// displayed becomes true only when the 0.2 second show has finished.
			StartCoroutine (ShowGUI (0.2f));
		}

		// Class should be informed when the prompt will no longer be shown.
		public void RemoveGUI(){
			// During the 0.2 second show displayed is still false, so a call in that window does
			// nothing.
			if (displayed) {
				foreach(WordPromptLetterController ctrl in letterControllers) {
					ctrl.StopParticles();
				}
			
				StartCoroutine(HideGUI(0.2f));
				
				if (StoryTextController.instance != null)
					StoryTextController.instance.OnWordPromptHidden();
			}
		}

		public Transform GetLetterTransform (int index)
		{
			// If we don't have letters, not in scope, etc, return invalid position on the map
			if (letterControllers == null || index < 0 || index >= letterControllers.Count) {
				// Null means there is no letter at that index, including before the first word is
				// built.
				return null;
			}
			return letterControllers [index].transform;
		}

		// Collidable with BoxCollider components
		public bool CheckCollision(Vector3 worldPosition, out int index)
		{
			float distance;
			return CheckCollision(worldPosition, out index, out distance);
		}

		/// <summary>
		/// Returns the first letter whose screen rectangle contains the point, not the nearest one.
		/// distance is in pixels from that letter's centre. On a miss, index and distance stay 0.
		/// </summary>
		public bool CheckCollision (Vector3 worldPosition, out int index, out float distance)
		{
			index = 0;
			distance = 0f;

			if (letterControllers != null) {
				if (guiCam == null) {
					// guiCam is set in Start, so calls made before Start report no hit.
					return false;
				}
				// Convert world position to screen pos to check letter bounds
				Vector3 screenPoint = guiCam.WorldToScreenPoint (worldPosition);
				for (int i=0; i<letterControllers.Count; ++i) {
					// Find letter's screen bounds
					BoxCollider collider = letterControllers [i].gameObject.GetComponent<BoxCollider>();
					Bounds bounds = collider.bounds;
					Rect screenRect = BoundsToScreenRect (bounds);
					if (screenRect.Contains (screenPoint)) {
						index = i;
						distance = (screenRect.center - new Vector2 (screenPoint.x, screenPoint.y)).magnitude;	// Distance between touch and the center of the target
						return true;
					}
				}
			}
		
			return false;
		}

		private Rect BoundsToScreenRect (Bounds bounds)
		{
			// Get cube's position and size
			Vector3 cubePos = bounds.center;
			Vector3 cubeExtents = bounds.extents;
		
			// Assumes camera is orthographic, will be wrong otherwise!
		
			// Bottom left corner
			Vector3 cubeSS_BL = guiCam.WorldToScreenPoint(cubePos + new Vector3(-cubeExtents.x, -cubeExtents.y, 0));
		
			// Top right corner
			Vector3 cubeSS_TR = guiCam.WorldToScreenPoint(cubePos + new Vector3(cubeExtents.x, cubeExtents.y, 0));
			
			return new Rect(cubeSS_BL.x, cubeSS_BL.y, cubeSS_TR.x-cubeSS_BL.x, cubeSS_TR.y-cubeSS_BL.y);
		}

		public void HighlightIndex(int index)
		{
			if (letterControllers != null) {
				for (int i = 0; i < letterControllers.Count; i++) {
					if (index == i) {
						letterControllers[i].ScaleUp();
					} else {
						letterControllers[i].ScaleDown();
					}
				}
			}
		}

		public void PromptIndex(int index, float promptTime)
		{
			if (letterControllers != null) {
				for (int i = 0; i < letterControllers.Count; i++) {
					WordPromptLetterController controller = letterControllers[i];
					if (controller != null) {
						bool displayPrompt = (index == i);
						// Every letter gets a state, so prompting one letter stops the prompt on
						// all the others. The sound plays only for the prompted index, and it
						// plays again on every call.
						letterControllers[i].SetPromptingState(displayPrompt, promptTime);
						if (displayPrompt)
						{
							letterControllers[i].PlayLetterSound();
						}
					}
				}
			}
		}

		public void ToggleHighlightAll(bool b){
			if (letterControllers != null) {
				foreach (WordPromptLetterController w in letterControllers) {
					if (b) {
						w.ScaleUp();
					} else {
						w.ScaleDown();
					}
				}
			}
		}

		/// <summary>
		/// Expects a valid index. The warning only covers the case where no word has been built
		/// yet.
		/// </summary>
		public void SetLetterComplete(int index){
			if (letterControllers != null) {
				letterControllers[index].SetFull();
				letterControllers[index].CompleteLetterEffect();
			} else {
				Debug.LogWarning("LetterGUI: Letter out of range.");
			}
		}


		public void PlayWordCompleteEffect() {
			if (letterControllers != null) {
				foreach (WordPromptLetterController w in letterControllers) {
					w.CompleteWordEffect();
				}
			}
		}

		#endregion

		private void DestroyOldWord (){
			if (letterControllers != null) {
				if (letterControllers.Count == 0) {
					return;
				}
				foreach (WordPromptLetterController w in letterControllers) {
					// Destroy takes effect at the end of the frame, so the old letters still exist
					// while NewWord creates the new ones.
					Destroy(w.gameObject);
				}

				letterControllers.Clear ();
			}
		}

		#region Animations/Transitions

		/// <summary>
		/// Scales the GUI word to full size over time
		/// </summary>
		/// <param name="time">Time.</param>
		IEnumerator ShowGUI (float time)
		{
			transform.localScale = Vector3.zero;
			isHiding = false;
			float startTime = Time.time;
			float elapsedTime = 0f;

			while(elapsedTime < time) {
				// override our show GUI
				if (isHiding) {
					yield break;
				}
				elapsedTime = (Time.time - startTime);
				float currentScale = (elapsedTime/time);
				currentScale = Mathf.Clamp01(currentScale);
				transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
				yield return null;
			}
			displayed = true;
			transform.localScale = originalScale;
		}

		/// <summary>
		/// Scales the GUI word from visible to zero scale over time
		/// </summary>
		/// <param name="time">Time.</param>
		IEnumerator HideGUI (float time)
		{
			isHiding = true;
			float startTime = Time.time;
			float elapsedTime = 0f;

			while(elapsedTime < time) {
				if (!isHiding) {
					yield break;
				}
				elapsedTime = (Time.time - startTime);
				float currentScale = 1 - (elapsedTime/time);
				currentScale = Mathf.Clamp01(currentScale);
				transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
				yield return null;
			}
			// If NewWord cleared isHiding during the shrink, the object stays active. Otherwise
			// the scale is restored before deactivating, so it is stored at originalScale.
			if (isHiding) {
				isHiding = false;
				displayed = false;
				transform.localScale = originalScale;
				gameObject.SetActive(false);
			}
		}
		#endregion
}
