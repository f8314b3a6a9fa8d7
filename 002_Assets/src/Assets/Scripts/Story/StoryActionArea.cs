using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#if UNITY_ANDROID
using CalmEditor;
using CalmStandalone;
#elif UNITY_IOS
using CalmEditor;
using CalmStandalone;
#endif


public class StoryActionArea : PlayerActionArea
{
	public static Dictionary<string, GameObject> spawnedAgents = new Dictionary<string, GameObject>();

	public class StageWord
	{
		private char[] letters;
		private bool[] letterState;
		private List<char> complete = new List<char>();
		private List<char> incomplete = new List<char>();

		public StageWord(string word)
		{
			this.SetWord(word);
		}

		public char[] Letters
		{
			get { return letters; }
			internal set { letters = value; }
		}

		public List<char> UnfinishedLetters { get { return incomplete; } }

		public List<char> FinishedLetters { get { return complete; } }

		public bool[] LetterState { get { return letterState; } }

		public int Progress
		{
			get
			{
				int count = 0;
				for (int i = 0; i < letterState.Length; i++)
				{
					if (letterState[i])
					{
						count++;
					}
					else
					{
						break;
					}
				}
				return count;
			}
			internal set
			{
				complete.Clear();
				incomplete.Clear();
				incomplete.AddRange(letters);
				for (int i = 0; i < value; i++)
				{
					letterState[i] = true;
					complete.Add(letters[i]);
					incomplete.Remove(letters[i]);
				}
			}
		}

		private void SetWord(string word)
		{
			letters = word.ToCharArray();
			letterState = new bool[letters.Length];
			
			for (int i=0; i<letters.Length; i++)
			{
				letterState[i] = false;
			}
			complete.Clear();
			incomplete.AddRange(letters);
		}

		public bool ContainsLetter(char letter, bool onlyNotCompleted, out int index)
		{
			index = 0;
			letter = char.ToUpper(letter);
			for (int i=0; i<letters.Length; i++)
			{
				if (char.ToUpper(letters[i]) == letter)
				{
					if ((!letterState[i] && onlyNotCompleted) || !onlyNotCompleted)
					{
						index = i;
						return true;
					}
				}
			}
			return false;
		}

		public bool IsWordCompleted()
		{
			for (int i=0; i<letterState.Length; i++)
			{
				if (!letterState[i])
				{
					return false;
				}
			}
			return true;
		}

		public bool IsLetterCompleted(int index)
		{
			return letterState[index];
		}

		public bool GuessLetter(char letter, int position)
		{
			if (position<0 || position>=letters.Length)
			{
				return false;
			}

			bool correctLetter = char.ToUpper(letter) == char.ToUpper(letters[position]);
			if(correctLetter && correctLetter!=letterState[position])
			{
				complete.Add(letters[position]);
				incomplete.Remove(letters[position]);
			}
			letterState[position] |= correctLetter;
			return correctLetter;
		}

		public override string ToString()
		{
			return new string(letters);
		}
	}

	[System.Serializable]
	public class LetterSpawnObject
	{
		[System.NonSerialized]
		internal InteractableActivateCondition iac;
		[System.NonSerialized]
		internal ParticleSystem particleSystem;
		[System.NonSerialized]
		internal FadeInOut fadeInOut;
		[System.NonSerialized]
		internal Collider collider;

		[Tooltip("If nemie character for this spawner.")]
		public string character;
		[Tooltip("The nemie spawner object.")]
		public GameObject spawner;

		public char Letter
		{
			get { return character[0]; }
			set { character = value.ToString(); }
		}

		public int[] priorityStages;
		
		internal void Show()
		{
			if (fadeInOut)
			{
				fadeInOut.FadeIn();
			}
			if (particleSystem)
			{
				if (!particleSystem.isPlaying)
				{
					particleSystem.Play(true);
				}
			}
			if (collider)
			{
				collider.enabled = true;
			}
		}

		internal void Hide()
		{
			if (particleSystem)
			{
				if (!particleSystem.isStopped)
				{
					particleSystem.Stop(true);
				}
			}
			if (fadeInOut)
			{
				fadeInOut.FadeOut();
			}
			if (collider)
			{
				collider.enabled = false;
			}
		}

		internal float priorityValue { get; set; }
	}
	
	[System.Serializable]
	public class StoryStage
	{
		[Tooltip("If area control buttons are hidden in this stage.")]
		public bool hideAreaControlButtons;

		[Tooltip("A list of story actions in this stage.")]
		public List<StoryAction> stageActions = new List<StoryAction>();

		[Tooltip("A list of story conditions in this stage.")]
		public List<StoryCondition> stageConditions = new List<StoryCondition>();

		[Tooltip("If player interaction is allowed in this stage.")]
		public bool allowPlayerInteraction = true;

		[Tooltip("If player click events is allowed in this stage.")]
		public bool defaultPlayerInteraction = true;

		public void Initialize(StoryActionArea parentArea, int stageIndex, StoryGroupAction parentGroup, bool repeated)
		{
			for (int i=0; i<stageActions.Count; i++)
			{
				if (stageActions[i] == null)
					continue;
				
				stageActions[i].SetParentActionArea(parentArea, stageIndex, parentGroup);
				stageActions[i].InitializeAction(repeated);
			}
			for (int i=0; i<stageConditions.Count; i++)
			{
				if (stageConditions[i] == null)
					continue;
				
				stageConditions[i].SetParentActionArea(parentArea, stageIndex, parentGroup);
				stageConditions[i].InitializeCondition();
			}
		}

		public void Deinitialize()
		{
			for (int i=0; i<stageActions.Count; i++)
			{
				if(stageActions[i] == null)
					continue;
				
				stageActions[i].DeinitializeAction(false);
				stageActions[i].SetParentActionArea(null, -1, null);
			}
			for(int i=0; i<stageConditions.Count; i++)
			{
				if(stageConditions[i] == null)
					continue;
				
				stageConditions[i].SetParentActionArea(null, -1, null);
				stageConditions[i].DeinitializeCondition();
			}
		}

		public void FinalizeActions(bool forced = false)
		{
			for (int i=0; i<stageActions.Count; i++)
			{
				if (stageActions[i] == null)
					continue;

				stageActions[i].FinalizeAction(forced);
			}
			for(int i=0; i<stageConditions.Count; i++)
			{
				if(stageConditions[i] == null)
					continue;
				
				stageConditions[i].ResetCondition();
			}
		}

		public bool IsStageCompleted()
		{
			bool completed = true;
			for (int j=0; j<stageActions.Count; j++)
			{
				if (stageActions[j] == null)
					continue;
				
				if(!stageActions[j].IsActionDone() && stageActions[j].ActionBlocking)
				{
					completed = false;
					break;
				}
			}
			return completed;
		}
	}

	public const string AnalyticCompleteArea = "complete-";

	private int currentStoryStage = 0;
	private bool isLeaving = false;
	private bool areaDone = false;
	private bool savedProgress = false;

	[Tooltip("If this story will display the option of being repeated at the end of it.")]
	public bool useRepeat = false;
	[Tooltip("If this story is repeatable.")]
	public bool isRepeatable = false;

	[Tooltip("A requirement to continue this story area, in case repeatable is checked above.")]
	[SerializeField]
	Requirement continueRequirement;

	[Tooltip("The story stages.")]
	public StoryStage[] storyStages;
	[Tooltip("The finalize stage.")]
	public StoryStage finalizeStage;
	
	[Tooltip("Reset this condition with repeatable actions.")]
	public LetterSpawnObject[] letterSpawnObjects;

	[Tooltip("Referenced external objects that needs to be reset with this story.")]
	public GameObject[] externalObjects;

	[System.Serializable]
	public class ResetTransform
	{
		[Tooltip("The transform to reset.")]
		public Transform transform;

		[Tooltip("The animation parameters to reset.")]
		public string[] resetParams;
	}

	[Tooltip("The transforms to reset with the story.")]
	public ResetTransform[] resetTransforms;
	ResetValues[] resetValues;

	[System.Serializable]
	public class ResetExternalParams
	{
		[Tooltip("The animation parameters to reset.")]
		public string[] resetParams;

		[Tooltip("If the parameter is a trigger.")]
		public bool[] isTrigger;
	}

	[Tooltip("Reset parameters for the referenced external objects that needs to be reset with this story.")]
	public ResetExternalParams[] externalResetParams;

	private class ResetValues
	{
		private Transform transform;
		private bool wasActive;
		private Vector3 resetPosition;
		private Quaternion resetRotation;
		private Vector3 resetScale;
		private Transform resetParent;
		private SpawnObject[] spawnObjects;

		private Animator animator;
		private Dictionary<Behaviour, bool> scripts = new Dictionary<Behaviour, bool>();
		private Dictionary<string, bool> animParams = new Dictionary<string, bool>();
		private List<string> animTriggerParams = new List<string>();

		public ResetValues(Transform transform, string[] resetParams)
			: this(transform, resetParams, null)
		{
		}

		public ResetValues(Transform transform, string[] resetParams, bool[] isTrigger)
		{
			this.transform = transform;
			this.wasActive = transform.gameObject.activeSelf;
			this.resetPosition = transform.localPosition;
			this.resetRotation = transform.localRotation;
			this.resetScale = transform.localScale;

			this.resetParent = transform.parent;

			Behaviour[] list = transform.GetComponentsInChildren<Behaviour>(true);
			for (int i = 0; i < list.Length; i++)
			{
				scripts.Add(list[i], list[i].enabled);
			}

			this.animator = transform.GetComponentInChildren<Animator>(true);
			if (animator != null && resetParams != null)
			{
				for (int i = 0; i < resetParams.Length; i++)
				{
					if (isTrigger != null && i<isTrigger.Length && isTrigger[i])
					{
						animTriggerParams.Add(resetParams[i]);
					}
					else
					{
						bool value = animator.GetBool(resetParams[i]);
						animParams.Add(resetParams[i], value);
					}
				}
			}
			
			this.spawnObjects = transform.GetComponentsInChildren<SpawnObject>(true);
		}

		public void Reset()
		{
			if (transform != null)
			{
				if (transform.gameObject.activeSelf != wasActive)
				{
					transform.gameObject.SetActive(wasActive);
				}

				Component[] list = transform.GetComponentsInChildren<Component>(true);
				for (int i = 0; i < list.Length; i++)
				{
					IResetable resetScript = list[i] as IResetable;
					if (resetScript != null)
					{
						resetScript.ResetScript();
					}
				}

				transform.parent = resetParent;
				transform.localPosition = resetPosition;
				transform.localRotation = resetRotation;
				transform.localScale = resetScale;

				foreach (KeyValuePair<Behaviour, bool> kvp in scripts)
				{
					if (kvp.Key != null)
						kvp.Key.enabled = kvp.Value;
				}
				
				if (animator != null)
				{
					animator.logWarnings = false;
					foreach (KeyValuePair<string, bool> kvp in animParams)
					{
						animator.SetBool(kvp.Key, kvp.Value);
					}
					foreach (string param in animTriggerParams)
					{
						animator.SetTrigger(param);
					}
					animator.logWarnings = true;
				}

				if (spawnObjects != null)
				{
					for (int i = 0; i < spawnObjects.Length; i++)
					{
						if (spawnObjects[i] != null)
						{
							spawnObjects[i].ResetObject();
						}
					}
				}
			}
		}
	}

	[Tooltip("The variables to reset with the story.")]
	public StoryVariable[] resetVariables;
	object[] resetVarValues;

	private bool isFinalizing;
	private bool playerInArea;

	[Tooltip("If this area is left automatically without having to press or scan.")]
	public bool autoLeaveArea;
	[Tooltip("If the player can auto forward in this area.")]
	public bool canAutoForward;
	[Tooltip("If canAutoForward is set to true, the player can always auto forward, even though area controls are disabled on stages.")]
	public bool canAlwaysAutoForward;

	[Tooltip("The camera position.")]
	public Transform cameraPoint;
	[Tooltip("The camera target position.")]
	public Transform cameraTarget;
	[Tooltip("The first position of the player when entering this area.")]
	public Transform playerStartPosition;
	[Tooltip("The last position of the player before moving to the next area.")]
	public Transform playerEndPosition;

	[Tooltip("The story agents.")]
	public List<StoryAgent> storyAgents = new List<StoryAgent>();
	
	private static List<StoryActionArea> storyAreaList = new List<StoryActionArea>();
	
	private List<GameObject> spawnedObjects = new List<GameObject>();
	
	public StoryStage CurrentStage
	{
		get { return storyStages[currentStoryStage]; }
	}
	
	public int CurrentStageIndex
	{
		get { return currentStoryStage; }
	}

	public bool IsFinalizing { get { return isFinalizing; } }
	
	public bool AreaDone { get { return areaDone; } }

	public override bool IsMajor { get { return true; } }
	
	bool isReset = true;

	void Awake()
	{
		// Initialize spawn objects
		for (int i = 0; i < letterSpawnObjects.Length; i++)
		{
			if (letterSpawnObjects[i].character.Length == 0)
			{
				Debug.LogWarning("Letter spawn object at index "+i+ " has no character set.", this);
			}
			else if (letterSpawnObjects[i].character.Length > 1)
			{
				Debug.LogWarning("Letter spawn object at index " + i + " has too many characters set.", this);
			}

			if (letterSpawnObjects[i].spawner == null)
			{
				Debug.LogWarning("Letter spawn object at index " + i + " has no spawner object set.", this);
			}

			if (letterSpawnObjects[i].spawner != null)
			{
				GameObject spawner = letterSpawnObjects[i].spawner;
				letterSpawnObjects[i].iac = spawner.GetComponent<InteractableActivateCondition>();
				letterSpawnObjects[i].particleSystem = spawner.GetComponentInChildren<ParticleSystem>();
				letterSpawnObjects[i].fadeInOut = spawner.GetComponentInChildren<FadeInOut>();
			}
		}

		// Initialize reset values
		this.resetValues = new ResetValues[resetTransforms.Length + externalObjects.Length];

		int start = 0;
		for (int i = 0; i < externalObjects.Length; i++)
		{
			if (externalObjects[i] != null)
			{
				string[] resetParams = (i < this.externalResetParams.Length) && externalResetParams[i] != null ?
					 externalResetParams[i].resetParams : null;
				bool[] isTrigger = (i < this.externalResetParams.Length) && externalResetParams[i] != null ?
					 externalResetParams[i].isTrigger : null;

				resetValues[start + i] = new ResetValues(externalObjects[i].transform, resetParams, isTrigger);
			}
		}
		start += externalObjects.Length;

		for (int i = 0; i < resetTransforms.Length; i++)
		{
			if (resetTransforms[i] != null && resetTransforms[i].transform != null)
			{
				resetValues[start + i] = new ResetValues(resetTransforms[i].transform, resetTransforms[i].resetParams);
			}
			else
			{
				resetValues[start + i] = null;
				Debug.LogWarning("Reset transform at index " + i + " is set to null!", this);
			}
		}

		// Initialize variable reset values
		resetVarValues = new object[resetVariables.Length];
		for (int i = 0; i < resetVariables.Length; i++)
		{
			if (resetVariables[i] != null)
			{
				resetVarValues[i] = resetVariables[i].GetValue();
			}
			else
			{
				resetVarValues[i] = 0;
				Debug.LogWarning("Reset variable at index "+i+" is set to null!", this);
			}
		}
		
		CollectStageObjects();

		CollectActorsParent();
	}

	void Start()
	{
		if (!playerInArea)
		{
			EnableAllStages(false);
			EnableActors(false);
		}
	}

	private void CollectStageObjects()
	{
		this.stagesObjects = new GameObject[storyStages.Length];
		this.finalizeStageObject = null;

		Transform t = transform.Search("StoryActions", 1);
		if (t != null)
		{
			int childCount = t.childCount;
			for (int i = 0; i < childCount; i++)
			{
				Transform child = t.GetChild(i);
				if (child.name == "StageFinal")
				{
					this.finalizeStageObject = child.gameObject;
				}
				else if (child.name.StartsWith("Stage"))
				{
					string stageName = child.name.Substring("Stage".Length);
					int idx = stageName.IndexOf(' ');
					if (idx >= 0)
					{
						stageName = stageName.Substring(0, idx);
					}
					int stageIndex;
					if (int.TryParse(stageName, out stageIndex))
					{
						stagesObjects[stageIndex] = child.gameObject;
					}
				}
			}
		}
	}

	private void CollectActorsParent()
	{
		Transform t = transform.Search("Actors", 2);
		if (t != null)
		{
			this.actorsParentObject = t.gameObject;
		}
		else
		{
			this.actorsParentObject = null;
		}
	}

	void OnEnable()
	{
		StoryActionArea.storyAreaList.Add(this);
	}
	
	void OnDisable()
	{
		StoryActionArea.storyAreaList.Remove(this);
	}

	private void SetStoryStage(int storyStage)
	{
		currentStoryStage = storyStage;
		for (int i=0; i<storyAgents.Count; i++)
		{
			storyAgents[i].SetStoryStage(currentStoryStage);
		}
	}

	private void AdvanceStoryStage(int storyStage)
	{
		if (storyStage < storyStages.Length)
		{
			currentStoryStage = storyStage;
			for (int i=0; i<storyAgents.Count; i++)
			{
				storyAgents[i].StageAdvanced(currentStoryStage);
			}
		}
		else
		{
			areaDone = true;
		}
	}
	
    private GameObject[] stagesObjects;
    private GameObject finalizeStageObject;
    private GameObject actorsParentObject;

	protected void Update()
	{
		if (playerInArea)
		{
			StoryStage currentStage = storyStages[currentStoryStage];
			bool isCompleted = UpdateStage(currentStage);
			if (isCompleted)
			{
				if (currentStage.IsStageCompleted())
				{
					this.AddNfcListener();

					currentStage.FinalizeActions();
					AdvanceStoryStage(currentStoryStage + 1);
				}
			}
			else
			{
				areaDone = false;
			}
			
			if (areaDone && !isRepeatable && !savedProgress)
			{
				savedProgress = true;
				if (!areaID.Empty && !PlayerProgression.HasCompletedStory(areaID.storyBook, areaID.ID))
				{
					PlayerProgression.SetStoryCompleted(areaID.storyBook, areaID.ID);
					PlayerProgression.SaveProgression();
				}
			}
			
			bool hideAreaControls = currentStage.hideAreaControlButtons;
			bool continueAvailable = false;
			if (isRepeatable)
			{
				if (continueRequirement == null || continueRequirement.IsAccomplished())
				{
					continueAvailable = true;
				}
			}

			if (AreaControlsGUIController.instance != null)
			{
				AreaControlsGUIController.instance.resetButtonAvailable = (areaDone && !hideAreaControls) && this.useRepeat;

				if (this.canAutoForward && this.canAlwaysAutoForward)
				{
					AreaControlsGUIController.instance.rightArrowAvailable = true;
				}
				else
				{
					AreaControlsGUIController.instance.rightArrowAvailable = (canAutoForward || continueAvailable || areaDone) && !hideAreaControls;
				}
			}

			if (areaDone)
			{
				if (isRepeatable && useRepeat)
				{
					RepeatArea();
				}
				else if (autoLeaveArea)
				{
					EnterNextArea(false);
				}
			}
		}
		else if (isFinalizing)
		{
			bool isCompleted = UpdateStage(finalizeStage);
			if (isCompleted)
			{
				this.RemoveNfcListener();
				isFinalizing = false;
				isBusy = false;
			}
		}
	}

	public static bool UpdateStage(StoryStage stage)
	{
		// Update all actions
		for (int i=0; i<stage.stageActions.Count; i++)
		{
			if (stage.stageActions[i] == null)
				continue;

			stage.stageActions[i].WaitForExecute(Time.deltaTime);
		}
		bool isCompleted = true;
		for (int i=0; i<stage.stageActions.Count; i++)
		{
			if (stage.stageActions[i] == null)
				continue;
			
			if(!stage.stageActions[i].IsActionDone())
			{
				if(stage.stageActions[i].ActionBlocking)
				{
					isCompleted = false;
				}
			}
			else
			{
				if (stage.stageActions[i].ActionActive)
				{
					if (stage.stageActions[i].isRepeatable)
					{
						if (stage.stageActions[i].WaitResetFrames <= 0)
						{
							stage.stageActions[i].ActionActive = false;
							stage.stageActions[i].ResetExecute();
						}
						else
						{
							stage.stageActions[i].WaitResetFrames--;
							isCompleted = false;
						}
					}
					else
					{
						stage.stageActions[i].ActionActive = false;
					}
				}
			}
		}
		return isCompleted;
	}

	public static void PushThroughStage(StoryStage stage)
	{
		for (int i=0; i<stage.stageActions.Count; i++)
		{
			if (stage.stageActions[i] == null)
				continue;

			stage.stageActions[i].ExecuteAction();
		}
	}

	private void InitializeCamera()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		GameSettings.CameraSetting = GameSettings.CameraMode.ZONES;

		farmCamera.CameraControlNodes = new Transform[1];
		farmCamera.CameraControlNodes[0] = cameraPoint;

		farmCamera.OverrideControlNodes = false;

		farmCamera.Targets = new FarmCamera.CameraTarget[1];
		farmCamera.Targets[0] = new FarmCamera.CameraTarget(cameraTarget, 1.0f);

		farmCamera.OverrideSettings(null);
	}

	private void SnapCameraInstant()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		farmCamera.ResetSmoothingParameters();

		if (cameraPoint != null)
		{
			farmCamera.transform.position = cameraPoint.transform.position;
			if (cameraTarget != null)
			{
				farmCamera.transform.rotation = Quaternion.LookRotation(cameraTarget.position - cameraPoint.position);
			}
		}
	}

    private void SnapPlayerInstant() 
    {
        if (playerStartPosition != null) 
        {
            var playerManager = GlobalFarmManagers.instance.playerManager;
            var selectedCharacterInfo = playerManager.GetCurrentActiveCharacter();
            if (selectedCharacterInfo != null)
            {
                var selectedCharacter =
                    selectedCharacterInfo.characterObject.GetComponent<FarmPlayer>();
                selectedCharacter.TeleportToGround(playerStartPosition.position, playerStartPosition.rotation);
            }
        }
    }

	public override void EnterArea(bool teleported)
	{
		base.EnterArea(teleported);

        if (teleported)
        {
            SnapCameraInstant();
            SnapPlayerInstant();
        }
	}

	public override void PrepareArea()
	{
		this.EnableActors(true);
	}

	public override void UnloadArea()
	{
		this.EnableActors(false);
	}

	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		EnableActors(true);

		EnableAllStages(true);

		InitializeCamera();

		if (fastForward)
		{
			SnapCameraInstant();
			SnapPlayerInstant();
		}

		for (int i = 0; i < storyStages.Length; i++)
		{
			storyStages[i].Initialize(this, i, null, false);
		}
		finalizeStage.Initialize(this, -1, null, false);

		areaDone = false;
		SetStoryStage(0);
		playerInArea = true;
		isReset = false;

		DisableAllNemieSpawners(null);
	}

	protected override IEnumerator OnExitArea(bool toNext)
	{
		AreaControlsGUIController.instance.rightArrowAvailable = true;
		AreaControlsGUIController.instance.continueButton = false;
		AreaControlsGUIController.instance.pulsateRightArrow = false;

		AreaControlsGUIController.instance.resetButtonAvailable = false;

		WordPromptController.instance.RemoveGUI();
		StorytimeGUIController.instance.ProgressBar.Hide();

		playerInArea = false;
		isBusy = false;
		isFinalizing = false;

		if (!isLeaving)
		{
			isBusy = true;
			if (!areaDone && canAutoForward)
			{
				isFinalizing = false;

				while (!ScreenFade.FadeOut(1))
					yield return null;

				while (!ScreenFade.IsFaded)
					yield return null;
				
				// Execute stage actions immediately
				if (currentStoryStage < storyStages.Length)
				{
					storyStages[currentStoryStage].FinalizeActions(true);
				}

				currentStoryStage = storyStages.Length;
				areaDone = true;

				StartCoroutine(FadeInScreen(0.2f));

				isFinalizing = true;

				PlayerManager playerManager = GlobalFarmManagers.instance.playerManager;
				PlayerManager.SpawnedCharacterInfo spawnedCharacter = playerManager.GetCurrentActiveCharacter();
				if (spawnedCharacter != null)
				{
					spawnedCharacter.characterObject.transform.parent = null;

					var state = new FarmPlayerIdle(null);
					var playerCharacter = spawnedCharacter.characterObject.GetComponent<FarmPlayer>();
					playerCharacter.stateMachine.SetNewState(state);

					playerCharacter.animationController.StopSitting();
					playerCharacter.animationController.StopFlying();
					playerCharacter.animationController.Idle();
				}
			}
			else
			{
				isFinalizing = true;
			}

			while (isFinalizing)
			{
				yield return null;
			}
		}

		for (int i = 0; i < storyStages.Length; i++)
		{
			storyStages[i].Deinitialize();
		}
		finalizeStage.Deinitialize();

		EnableAllStages(false);
	}

	private IEnumerator FadeInScreen(float waitTime)
	{
		while (this.isFinalizing)
			yield return null;

		while (Map.CurrentArea == this)
			yield return null;

		yield return new WaitForSeconds(waitTime);

		ScreenFade.FadeIn(1);
	}

	protected override void OnForceLeaveArea(bool toNext, bool reset)
	{
		isLeaving = true;
		if (!canAutoForward && !reset && finalizeStage.stageActions.Count > 0)
		{
			PushThroughStage(finalizeStage);
		}

		this.EnableActors(false);
		ProcessExitArea();
		if (reset)
		{
			ResetArea();
		}

		isLeaving = false;
	}

	public void ResetArea()
	{
		if (!isReset)
		{
			isReset = true;
			for (int i = 0; i < resetValues.Length; i++)
			{
				if (resetValues[i] != null)
				{
					resetValues[i].Reset();
				}
			}

			for (int i = 0; i < resetVariables.Length; i++)
			{
				if (resetVariables[i] != null)
				{
					resetVariables[i].SetValue(resetVarValues[i]);
				}
			}

			for (int i = 0; i < spawnedObjects.Count; i++)
			{
				if (spawnedObjects[i] != null)
				{
					GameObject.Destroy(spawnedObjects[i]);
				}
			}
			spawnedObjects.Clear();
		}

		EnableActors(false);
	}

	public void AddStoryAgent(StoryAgent agent)
	{
		if (agent != null && !storyAgents.Contains(agent))
		{
			agent.SetStoryStage(currentStoryStage);

			storyAgents.Add(agent);
		}
	}

	public void RemoveStoryAgent(StoryAgent agent)
	{
		if (agent != null && storyAgents.Contains(agent))
		{
			storyAgents.Remove(agent);
		}
	}

	public void AddSpawnedObject(GameObject obj)
	{
		if (obj != null && !spawnedObjects.Contains(obj))
		{
			spawnedObjects.Add(obj);
		}
	}

	// Nemie spawner actions
	public LetterSpawnObject[] GetSpawnerObjects(char letter)
	{
		// Collect all nemie spawner objects for given letter
		if (letterSpawnObjects == null)
			return null;

		letter = char.ToLower(letter);
		List<LetterSpawnObject> validSpawners = new List<LetterSpawnObject>();

		for (int i = 0; i < letterSpawnObjects.Length; i++)
		{
			if (char.ToLower(letterSpawnObjects[i].Letter) == letter)
			{
				validSpawners.Add(letterSpawnObjects[i]);
			}
		}

		return validSpawners.ToArray();
	}

	public LetterSpawnObject GetFirstSpawnerObject(char letter)
	{
		if (letterSpawnObjects == null)
			return null;

		letter = char.ToLower(letter);
		for (int i = 0; i < letterSpawnObjects.Length; i++)
		{
			if (char.ToLower(letterSpawnObjects[i].Letter) == letter)
			{
				return letterSpawnObjects[i];
			}
		}

		return null;
	}

    public LetterSpawnObject GetBestSpawnerObject(char letter)
    {
        // Get best available nemie spawner object for given letter, 
        // based on which is the best option for current camera view
        LetterSpawnObject[] allObjects = GetSpawnerObjects(letter);
        if (allObjects.Length > 1)
        {
            // Check for priority stage first
            for (int j = 0; j < allObjects.Length; j++)
            {
                int[] priorityStages = allObjects[j].priorityStages;
                if (priorityStages != null && priorityStages.Length > 0)
                {
                    for (int i = 0; i < priorityStages.Length; i++)
                    {
                        if (priorityStages[i] == this.currentStoryStage)
                            return allObjects[j];
                    }
                }
            }

            // Evaluate candidates.
            // Criteria:
            // - Raycast visibility (Not blocked)
            // - Camera frustum
            // - Camera proximity
            int layerMask = 1 << LayerMask.NameToLayer("Default");
            FarmCamera fc = GlobalFarmManagers.instance.farmCamera;
            Matrix4x4 cameraMatrix;
            Vector3 cameraPosition;
            Quaternion cameraRotation;
            fc.GetFutureCamera(out cameraMatrix, out cameraPosition, out cameraRotation);
            Vector3 cameraDir = cameraRotation * Vector3.forward;

            Plane[] cameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(cameraMatrix);
            for (int i = 0; i < allObjects.Length; i++)
            {
                GameObject go = allObjects[i].spawner;

                // Evaluate visibility
                Vector3 p = go.transform.position;
                Vector3 dir = p - cameraPosition;
                float dist = dir.magnitude;
                dir /= dist;

                // Mininum distance to target (for the raycast)
                dist = Mathf.Max(dist - 5.0f, 0.5f);

                // Raycast
                RaycastHit hit;
                bool raycastVisible = !Physics.Raycast(cameraPosition, dir, out hit, dist, layerMask);

                // Evaluate frustum
                bool frustumVisible = GeometryUtility.TestPlanesAABB(cameraFrustumPlanes, go.GetComponent<Collider>().bounds);

                // Evaluate proximity (position and angle)
                // Based on ray distance
                float dot = Vector3.Dot(dir, cameraDir);

                // Evaluate score
                float score = 0;
                if (raycastVisible) score += 100;
                if (frustumVisible) score += 50;
                score += (dot * 100);
                score += 40 * Mathf.Clamp01((50 - dist) / 50);

                // Save score
                allObjects[i].priorityValue = score;
            }

            // Check best priority score
            LetterSpawnObject bestCandidate = null;
            float bestScore = -1;
            for (int i = 0; i < allObjects.Length; i++)
            {
                if (bestCandidate == null || allObjects[i].priorityValue > bestScore)
                {
                    bestCandidate = allObjects[i];
                    bestScore = allObjects[i].priorityValue;
                }
            }

            if (bestCandidate == null)
            {
                Debug.LogWarning("Unable to find any nemie spawner object for letter '" + letter + "' inside the main camera frustum, picking the first one.");
                bestCandidate = allObjects[0];
            }

            return bestCandidate;
        }
        else if (allObjects.Length == 1)
        {
            return allObjects[0];
        }

		return null;
    }

	public InteractableActivateCondition GetSpawnerActivator(char letter)
	{
        LetterSpawnObject spawner = GetBestSpawnerObject(letter);
		if (spawner  != null)
		{
			this.FetchSpawnObjectComponents(spawner);
			return spawner.iac;
		}
		return null;
	}

	private void FetchSpawnObjectComponents(LetterSpawnObject lso)
	{
		if (lso.particleSystem==null)
		{
			lso.particleSystem = lso.spawner.GetComponentInChildren<ParticleSystem>(true);
		}
		if (lso.fadeInOut==null)
		{
			lso.fadeInOut = lso.spawner.GetComponentInChildren<FadeInOut>(true);
		}
		if (lso.collider == null)
		{
			lso.collider = lso.spawner.GetComponentInChildren<Collider>(true);
		}
	}

	private bool ContainsLetter(char[] letters, char letter)
	{
		for (int i = 0; i < letters.Length; i++)
		{
			if (char.ToLower(letters[i]) == letter)
				return true;
		}
		return false;
	}

	public void EnableAllNemieSpawners(char[] letters)
	{
        // Enable all the needed nemie spawner objects
        if (letterSpawnObjects == null)
			return;

		List<char> currentLetters = new List<char>();
		for (int i=0; i<letters.Length; i++)
		{
			char letter = letters[i];
			if (!currentLetters.Contains(letter))
			{
				currentLetters.Add(letter);
				LetterSpawnObject spawner = GetBestSpawnerObject(letter);
				if (spawner!=null)
				{
					this.FetchSpawnObjectComponents(spawner);
	
					InteractableActivateCondition iac = spawner.iac;
					if (iac!=null)
					{
						if (iac.requirements.Length>0)
						{
							iac.requirements[0].variable.SetValue(1);
						}
						spawner.Show();
					}
				}
			}
		}
	}

	public void DisableAllNemieSpawners(char[] letters)
	{
		// Disable the nemie spawners for given letters. If the letters list is null, disable all of them
		if (letterSpawnObjects == null)
			return;

		for (int i = 0; i < letterSpawnObjects.Length; i++)
		{
			LetterSpawnObject spawner = letterSpawnObjects[i];
			if (spawner.spawner == null)
				continue;
			
			this.FetchSpawnObjectComponents(spawner);

			InteractableActivateCondition iac = spawner.iac;
			if (iac!=null)
			{
				char letter = char.ToLower(letterSpawnObjects[i].Letter);
				if (letters == null || ContainsLetter(letters, letter))
				{
					if (iac.requirements.Length > 0)
					{
						iac.requirements[0].variable.SetValue(0);
					}
					spawner.Hide();
				}
			}
		}
	}

	public void StopPromptingForLetter(char letter)
	{
		if (letterSpawnObjects == null)
			return;

		for (int i = 0; i < letterSpawnObjects.Length; i++)
		{
			LetterSpawnObject spawner = letterSpawnObjects[i];
			if (char.ToLower(letterSpawnObjects[i].Letter) == char.ToLower(letter))
			{
				InteractableActivateCondition iac = spawner.iac;
				if (iac != null)
				{
					if (iac.requirements.Length > 0)
					{
						iac.requirements[0].variable.SetValue(0);
					}
					spawner.Hide();
				}
			}
		}
	}

	public static void ResetAllAreas()
	{
		foreach (var area in storyAreaList)
		{
			area.ResetArea();
		}
	}

	private void EnableActors(bool state)
	{
		if (this.actorsParentObject != null && this.actorsParentObject.activeSelf != state)
		{
			this.actorsParentObject.SetActive(state);
		}
	}

    private void EnableAllStages(bool state)
	{
		for (int i = 0; i <= stagesObjects.Length; i++)
		{
			this.EnableStage(i, state);
		}
	}

	private void EnableStage(int stageIndex, bool state)
	{
		if (stageIndex>=0)
		{
			if (stageIndex < this.stagesObjects.Length)
			{
				if (this.stagesObjects[stageIndex] != null && this.stagesObjects[stageIndex].activeSelf != state)
				{
					this.stagesObjects[stageIndex].SetActive(state);
				}
			}
			else if (stageIndex == this.stagesObjects.Length)
			{
				if (this.finalizeStageObject != null && this.finalizeStageObject.activeSelf != state)
				{
					this.finalizeStageObject.SetActive(state);
				}
			}
		}
	}

	private void EnableFinalizeStage(bool state)
	{
		this.EnableStage(this.stagesObjects.Length, state);
	}

	public static bool ObjectSpawned(string objectID, GameObject obj)
	{
		if (!spawnedAgents.ContainsKey(objectID))
		{
			spawnedAgents.Add(objectID, obj);
			return true;
		}
		return false;
	}

	public static bool IsObjectSpawned (string objectID)
	{
		return spawnedAgents.ContainsKey(objectID);
	}

	public static void ObjectDespawned(string objectID)
	{
		if (spawnedAgents.ContainsKey(objectID))
		{
			spawnedAgents.Remove(objectID);
		}
	}

	public static GameObject FindObject(string objectID)
	{
		if (spawnedAgents.ContainsKey(objectID))
		{
			return spawnedAgents[objectID];
		}
		return null;
	}

    public override bool GetEndPosition(bool start, out Vector3 position, out Quaternion rotation)
    {
        if (start && playerStartPosition != null)
        {
            position = playerStartPosition.position;
            rotation = playerStartPosition.rotation;
            return true;
        }
        else if (!start && playerEndPosition != null)
        {
            position = playerEndPosition.position;
            rotation = playerEndPosition.rotation;
            return true;
        }

        position = Vector3.zero;
        rotation = Quaternion.identity;
        return false;
    }
}
