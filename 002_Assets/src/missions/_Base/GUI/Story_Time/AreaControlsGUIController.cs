/*
 * Runs the story-time area controls. Each frame, Update shows or hides the right arrow and reset
 * button from the current map area's state, the availability flags and any pending continue
 * request. The button handler methods move the player between areas, finish a word prompt or
 * complete a continue condition. rightVisible and resetButtonVisible track visibility, so Show and
 * Hide are called only on changes.
 */
using UnityEngine;

public class	AreaControlsGUIController : MonoBehaviour {
	public static AreaControlsGUIController	instance ;
	
	public Button	rightArrow ;
	public Button	resetButton ;
	public MapGUIController	mapGUI ;
	public bool	rightArrowAvailable = true ;
	public bool	resetButtonAvailable ;
	public bool	pulsateRightArrow ;
	public float	pulsateScale = 0.06f ;
	public float	pulsateDuration = 1f ;
	public bool	continueButton ;
	public int	extraContinueCount = 0 ;
	private bool rightVisible = false;
	private bool resetButtonVisible = false;
	
	void	Awake() {
		if (instance == null)	instance = this ;
		
		// The arrow starts hidden to match rightVisible being false.
		rightArrow.Hide(false) ;
		if (GlobalFarmManagers.instance != null) {
			map = GlobalFarmManagers.instance.map ;
		}
	}
		
	/// <summary>
	/// Number of frames in a row that the current area must be busy, or unusable, before the
	/// controls are hidden.
	/// </summary>
	private const int	MinReqBusyFrames = 3 ;
	
	private	int busyFrames = 0 ;
	
	private	Map	map ;
		
	void	Update() {
		// A continue request reuses the right arrow, even when there is no next area.
		bool showContinueButton = continueButton || extraContinueCount > 0 ;
		
		if ((map != null && map.IsTeleporting) || mapGUI.IsOpen) {
			showContinueButton = false ;
		}
		
		PlayerActionArea	currentArea = Map.CurrentArea ;
		
		if (currentArea != null && !currentArea.IsBusy && !mapGUI.IsOpen) {
			if (map == null || !map.IsTeleporting) {
				PlayerTransitionArea	transitionArea = currentArea as PlayerTransitionArea ;
				bool	transitionAreaIsInTransition = transitionArea != null ? transitionArea.IsInTransition : false ;
				bool	transitionAreaIsTransitionForward = transitionArea != null ? transitionArea.IsTransitionForward : true ;
				
				bool	hasArrowRight = (currentArea.NextArea != null || transitionAreaIsInTransition && transitionAreaIsTransitionForward) ;
				
				// Shows the arrow when it is hidden and one of two cases holds. Either a next area
				// exists (or a forward transition is running) with the arrow available, or a
				// continue is pending. The arrow is hidden again only once neither case holds.
				bool	showRight = !rightVisible && rightArrowAvailable && hasArrowRight || showContinueButton && !rightVisible ;
				bool	hideRight = (rightVisible && !hasArrowRight || !rightArrowAvailable && rightVisible) && !showContinueButton ;
				
				if (showRight) {
					rightVisible = true ;
					rightArrow.Show(true, false) ;
				}
				
				if (hideRight) {
					rightVisible = false ;
					rightArrow.Hide(true) ;
				}
				
				bool showResetButton = !resetButtonVisible && resetButtonAvailable ;
				bool hideResetButton = resetButtonVisible && !resetButtonAvailable ;
				
				if (showResetButton) {
					resetButtonVisible = true ;
					resetButton.Show(true, false) ;
				}
				
				if (hideResetButton) {
					resetButtonVisible = false ;
					resetButton.Hide(true) ;
				}
				
				// The pulse restarts only when no scaling animation is playing and the arrow is
				// not held, so it does not clash with the press effect.
				if ((rightArrowAvailable || showContinueButton)) {
					if (pulsateRightArrow && !rightArrow.pressed && !rightArrow.guiAnimation.IsPlaying(GUIAnimation.AnimationCategory.Scaling)) {
						rightArrow.guiAnimation.PlayBump(pulsateScale, pulsateDuration, false) ;
					}
				}
				
				// An idle frame resets the busy counter.
				busyFrames = 0 ;
				
				return ;
			}
		}
		
		// With an area present, a short busy spell is ignored. For example, if the area is busy
		// for two frames and then idle again, busyFrames reaches only 2 and the controls stay. On
		// the third busy frame they are hidden. With no current area, they are hidden at once.
		if (currentArea != null) {
			busyFrames ++ ;
			if (busyFrames < MinReqBusyFrames)	return ;
		} else {
			busyFrames = 0 ;
		}
		
		if (rightVisible) {
			rightVisible = false ;
			rightArrow.Hide(true) ;
		}
		if (resetButtonVisible) {
			resetButtonVisible = false ;
			resetButton.Hide(true) ;
		}
		
		return ;
	}
	
	FarmPlayer GetPlayer() {
		PlayerManager.SpawnedCharacterInfo character	= GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if(character == null) return null ;
		return character.characterObject.GetComponent<FarmPlayer>() ;
	}
	
	void	NextAreaButton() {
		PlayerActionArea	currentArea = Map.CurrentArea ;
		StoryActionArea	storyActionArea = currentArea as StoryActionArea ;
		
		// Advancing is allowed when the area is not a story area, or when the story area is done,
		// repeatable or able to auto-forward. Otherwise the press goes to a pending continue
		// instead.
		bool	storyActionAreaIsDone =
			storyActionArea != null && (storyActionArea.AreaDone || storyActionArea.isRepeatable || storyActionArea.canAutoForward) ||
			storyActionArea == null ;
		
		if (storyActionAreaIsDone) {
			if (currentArea != null && !currentArea.IsBusy) {
				if (map == null || !map.IsTeleporting) {
					PlayerTransitionArea	transitionArea = currentArea as PlayerTransitionArea ;
					
					FarmPlayer	player = GetPlayer() ;
					
					// During a transition that is moving backwards, the press only turns the rail
					// movement forward and does not enter the next area.
					if (transitionArea != null && transitionArea.IsInTransition && player != null) {
						if (transitionArea.IsTransitionForward == false) {
							FarmPlayerRail	playerRail = player.GetState<FarmPlayerRail>() ;
							if (playerRail != null) {
								playerRail.MoveForward = true ;
								transitionArea.IsTransitionForward = true ;
							}
							return ;
						}
					}
					
					// Transition areas, and story areas that auto-forward before being done, enter
					// the next area with a quick transition.
					bool	quickTransition =
						transitionArea != null  ||
						(storyActionArea != null && !storyActionArea.AreaDone && storyActionArea.canAutoForward) ;
					
					currentArea.EnterNextArea(quickTransition) ;
				}
			}
		} else if (continueButton) {
			WordPromptStoryAction wordPromptAction = WordPromptStoryAction.ActiveWordPrompt ;
			if (wordPromptAction != null && wordPromptAction.AllowCompletion) {
				wordPromptAction.CatchAllLetters() ;
				continueButton = false ;
			}
		} else if (extraContinueCount > 0) {
			// Every ready condition marked skipQueuing is completed, but only the first of the
			// others is, so each press uses up one queued continue.
			ContinueStoryCondition[] conds = StoryCondition.GetActiveAndReadyConditions<ContinueStoryCondition>() ;
			if (conds.Length > 0) {
				System.Collections.Generic.List<ContinueStoryCondition> allowedConditions = new System.Collections.Generic.List<ContinueStoryCondition>() ;
				for (int i = 0; i < conds.Length; i++) {
					if (conds[i].skipQueuing) {
						conds[i].SetAsDone();
					} else {
						allowedConditions.Add(conds[i]) ;
					}
				}
				if (allowedConditions.Count > 0) {
					allowedConditions[0].SetAsDone();
				}
			} else {
				Debug.LogWarning("Something went extremely wrong. No continue story conditions found active and ready, but were still registered.", this) ;
			}
		}
	}
	
	void	PreviousAreaButton() {
		PlayerActionArea	currentArea = Map.CurrentArea ;
		
		if (currentArea != null && !currentArea.IsBusy) {
			if (map == null || !map.IsTeleporting) {
				PlayerTransitionArea	transitionArea = currentArea as PlayerTransitionArea ;
				
				FarmPlayer	player = GetPlayer() ;
				
				// Mirrors NextAreaButton: a forward transition in progress is reversed instead of
				// leaving the area.
				if (transitionArea != null && transitionArea.IsInTransition && player != null) {
					if (transitionArea.IsTransitionForward == true) {
						FarmPlayerRail	playerRail = player.GetState<FarmPlayerRail>() ;
						if (playerRail != null) {
							playerRail.MoveForward = false ;
							transitionArea.IsTransitionForward = false ;
						}
						return ;
					}
				}
				
				bool	quickTransition = transitionArea != null ;
				
				currentArea.EnterPreviousArea(quickTransition) ;
			}
		}
	}
	
	void	ResetStoryButton() {
		StoryActionArea storyActionArea = Map.CurrentArea as StoryActionArea ;
		if (storyActionArea != null) {
			// Teleports the map to the current story area's own ID.
			Map map = GlobalFarmManagers.instance.map ;
			if (map != null) {
				map.TeleportID(storyActionArea.areaID.ID, true) ;
			}
		}
	}
	
	// Only used for starting the game. Helper
	void	StartGameButton() {
		NextAreaButton() ;
	}
}
