/*
 * Offers the player a choice between prefabs through the choices HUD and spawns the picked one
 * under parent at a fixed local pose. ExecuteAction builds usedChoices, the choice indices to
 * show, from UseChoice and caps it at three, drawing them at random when there are more or when
 * randomizeOrder is set. ItemChoosen maps the HUD slot back to the choice index, updates the
 * return and mask variables, spawns the character-specific or default prefab and calls OnChosen
 * for subclasses. The spawned object can be registered with StoryActionArea under spawnedID; it is
 * destroyed on deinitialization when despawn or reset is set, and otherwise at the next
 * initialization.
 */
using UnityEngine;
using Toys;

/// <summary>
/// Makes the player choose between different prefabs spawned in the world
/// </summary>
public class ChooseSpawnStoryAction : StoryAction 
{
	[System.Serializable]
	public class Choice
	{
		[Tooltip("Prefab to instantiate")]
		public GameObject prefab;

		[Tooltip("Choise Icon")]
		public Sprite icon;

		[Tooltip("Special prefabs depending on current character")]
		public CharacterChoice[] characterChoices;

		[Tooltip("Action disk used to activate this choice")]
        public ToyType actionDisk; //custom action disk to activate this choice

		[Tooltip("Analytics event name")]
		public string analyticEventName;

        /// <summary>
        /// Returns the prefab of the first characterChoices entry matching toyType; if that entry's
        /// prefab is null the search stops and the default prefab is returned, so a later entry for
        /// the same toy type is never used.
        /// </summary>
        public GameObject GetPrefab( ToyType toyType )
        {
            //Do we have a special prefab for the current playable toy?
            if( characterChoices != null ) {
                for( int i = 0; i < characterChoices.Length; ++i ) {
                    if( characterChoices[ i ].toyType == toyType ) {
                        if( characterChoices[ i ].prefab != null ) {
                            return characterChoices[ i ].prefab;
                        }
                        break;
                    }
                }
            }

            //Nothing so return the default prefab
            return prefab; 
        }
	}

    [System.Serializable]
    public class CharacterChoice
    {
        public ToyType toyType;
        public GameObject prefab;
    }


    [Tooltip("Set spawned object parent to this.")]
	[SerializeField]
	private Transform parent;

	[Tooltip("Set spawned object local position to this value. Spawned object position will be parent position + local position")]
	[SerializeField]
	private Vector3 localPosition = Vector3.zero;
	
	[Tooltip("Set spawned object local rotation to this value. Spawned object rotation will be parent rotation + local rotation")]
	[SerializeField]
	private Vector3 localRotation = Vector3.zero;

	[Tooltip("Choices to choose from")]
	[SerializeField]
	protected Choice[] choices;

	[Tooltip("If the order of the choices should be random.")]
	[SerializeField]
	private bool randomizeOrder = false;

	[Tooltip("If we use custom action disks for choices.")]
	[SerializeField]
	private bool useCustomActionDisks = false;
	
	[Tooltip("If the custom action disks are additional to the default action disks.")]
	[SerializeField]
	private bool customActionDisksAdditional = false;

	[Tooltip("Should spawned object be destroyed when this action is deinitialized?")]
	[SerializeField]
	private bool despawn = true;

	[Tooltip("Choice prompt will be placed on the same position as this transform")]
	[SerializeField]
	private Transform promptTransform;

	[Tooltip("Choice prompt position will be offset by this amount in screen space")]
	[SerializeField]
	private Vector2 promptScreenSpaceOffset = Vector2.zero;

	[Tooltip("Choice prompt position will be offset by this amount in viewport space")]
	[SerializeField]
	private Vector2 promptViewportOffset = Vector2.zero;

	[Tooltip("This variable will contain index of choice after the player has chosen something")]
	[SerializeField]
	private IntStoryVariable returnVariable;

	[Tooltip("This variable will contain the spawned object after the player has chosen something")]
	[SerializeField]
	private GameObjectVariable returnObjVariable;

	[Tooltip("This variable will set the bit with index of choice to 1")]
	[SerializeField]
	private IntStoryVariable maskVariable;
	
	[Tooltip("This sound will be played when the player makes a choice")]
	[SerializeField]
	private AudioClip choiceSound;
	
	private bool hasChosen;
	
	/// <summary>
	/// Maps HUD slots to indices in choices; it is rebuilt, and possibly shuffled, on each execute.
	/// </summary>
	private int[] usedChoices;
	/// <summary>
	/// Protected so subclasses can reach the most recently spawned object; it is set back to null
	/// once destroyed.
	/// </summary>
	protected GameObject spawnedChoice;

	/// <summary>
	/// True only when StoryActionArea.ObjectSpawned accepted the registration, so only then is
	/// ObjectDespawned called for spawnedID.
	/// </summary>
	private bool ownSpawnedObject;

    [Tooltip("Spawned object ID. The object will be registered to Action Area with this ID")]
    [SerializeField]
    private string spawnedID;


	public override void InitializeAction( bool repeated )
	{
		hasChosen = false;

		// A previous run that did not despawn leaves its object alive; it is cleaned up here
		// before a new choice can spawn another.
		if( spawnedChoice != null ) {
			Destroy( spawnedChoice );
			spawnedChoice = null;
		}
		if( ownSpawnedObject ) {
			StoryActionArea.ObjectDespawned( spawnedID );
		}
		ownSpawnedObject = false;

		if( promptTransform == null ) {
			Debug.LogError( "ChooseSpawnStoryAction doesn't have a prompt transform set.", this );
		}
		for( int i = 0; i < choices.Length; i++ ) {
			if( choices[ i ].prefab == null ) {
				Debug.LogError( "ChooseSpawnStoryAction missing choice prefab at index " + i, this );
			}
			if( choices[ i ].icon == null ) {
				Debug.LogError( "ChooseSpawnStoryAction missing choice icon at index " + i, this );
			}
            if( choices[ i ].characterChoices != null ) {
                for( int t = 0; t < choices[ i ].characterChoices.Length; ++t ) {
                    if( choices[ i ].characterChoices[ t ].prefab == null ) {
                        Debug.LogError( "ChooseSpawnStoryAction missing character choice prefab at index " + t + " inside choice at index " + i, this );
                    }
                }
            }
		}
	}



	public override void ExecuteAction()
	{
		hasChosen = false;

		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		
		//Select what choices the player should see
		int activeChoices = 0;
		// Two passes over UseChoice: the first counts so the array can be sized exactly, the
		// second fills it in order.
		for( int i = 0; i < choices.Length; i++ ) {
			if( this.UseChoice( i ) ) {
				activeChoices++;
			}
		}
		usedChoices = new int[ activeChoices ];
		int numSet = 0;
		for( int i = 0; i < choices.Length; i++ ) {
			if( this.UseChoice( i ) ) {
				usedChoices[ numSet++ ] = i;
			}
		}

		// Picks min(3, count) distinct indices without replacement. With five visible choices,
		// three of them are shown in random order; with two choices and randomizeOrder set, both
		// are shown shuffled.
		if( usedChoices.Length > 3 || randomizeOrder ) {
			int good = Mathf.Min( 3, usedChoices.Length );

			System.Collections.Generic.List<int> choicesList = new System.Collections.Generic.List<int>( usedChoices );
			System.Collections.Generic.List<int> newRandomChoices = new System.Collections.Generic.List<int>();

			for( int i = 0; i < good; ++i ) {
				int randomIndex = UnityEngine.Random.Range( 0, choicesList.Count );
				newRandomChoices.Add( choicesList[ randomIndex ] );
				choicesList.RemoveAt( randomIndex );
			}

			usedChoices = newRandomChoices.ToArray();
		}
		
		//Pick out the icons to display
		Sprite[] chosenIcons = new Sprite[ usedChoices.Length ];
		ToyType[] actionDisks = useCustomActionDisks ? new ToyType[ usedChoices.Length ] : null;
		string[] analyticEventNames = new string[usedChoices.Length];
		for( int i = 0; i < usedChoices.Length; ++i )
		{
			int index = usedChoices[ i ];
			chosenIcons[ i ] = choices[ index ].icon;
            if( useCustomActionDisks ) {
                actionDisks[ i ] = choices[ index ].actionDisk;
            }
			analyticEventNames[ i ] = choices[ index ].analyticEventName;
		}
		
		//Display the prompt!
		choicesHud.SetIcons( chosenIcons, actionDisks, analyticEventNames, customActionDisksAdditional );
		choicesHud.SetPosition( promptTransform.position, promptScreenSpaceOffset, promptViewportOffset );
		choicesHud.DisplayChoices( new ChoicesHudGUIController.ChoiceCallback( ItemChoosen ) );
	}

	/// <summary>
	/// Subclasses can override this to filter choices; by default, with a mask, choice i is offered
	/// only when bit i is set, and without one every choice is offered.
	/// </summary>
	protected virtual bool UseChoice( int index )
	{
		//Should we use this choice?
		if( maskVariable != null ) {
			return ( maskVariable.value & 1 << index ) != 0;
		}
		
		return true;
	}

	/// <summary>
	/// The HUD reports the slot index. For example, if usedChoices is [4, 1, 3] and slot 0 is
	/// picked, choice 4 is written to returnVariable, its mask bit is cleared and its prefab is
	/// spawned.
	/// </summary>
	private void ItemChoosen( int index )
	{
		hasChosen = true;

		//Get the real index
		if( index >= 0 && index < usedChoices.Length )
		{
			int foundIndex = usedChoices[ index ];
			
			//Set the variable!
			if( returnVariable != null ) {
				returnVariable.value = foundIndex;
			}
			
			//And the mask if it is being used
			if( maskVariable != null ) {
				maskVariable.value &= ~( 1 << foundIndex );
			}
			
			//Spawn the prefab if we have one
            PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            // Without an active character, the default ToyType value is used for the lookup.
            GameObject objectToSpawn = choices[ foundIndex ].GetPrefab( characterInfo != null ? characterInfo.characterType : default( ToyType ) );
            this.SpawnChoice( objectToSpawn );
			
			if( choiceSound != null )
			{
				GlobalCustomSound.Play2DClip( choiceSound, Vector3.zero, 1.0f, "global" );
			}

			// Called after spawning, so overrides can already read spawnedChoice.
			this.OnChosen( foundIndex );
		}
		else {
			Debug.LogError( "A choice outside of the range was choosed: " + index );
		}
		
		//Hide it
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();
	}

	protected virtual void OnChosen( int index )
	{
	}

	/// <summary>
	/// A null prefab spawns nothing and leaves spawnedChoice, the registration and
	/// returnObjVariable untouched.
	/// </summary>
	private void SpawnChoice(GameObject prefab){

		//Hack to disable the start on ground script
		if (prefab != null){
			spawnedChoice = GameObject.Instantiate(prefab); 
			spawnedChoice.transform.parent = parent;
			spawnedChoice.transform.localPosition = localPosition;
			// localRotation holds Euler angles in degrees, applied relative to parent just like
			// the position.
			spawnedChoice.transform.localRotation = Quaternion.Euler( localRotation );
			
			StartOnGround onGround = spawnedChoice.GetComponent<StartOnGround>();
			if (onGround != null){
				Destroy(onGround);
			}

			// Registration only happens when spawnedID is non-empty.
			if( spawnedID.Length > 0 ) {
				ownSpawnedObject = StoryActionArea.ObjectSpawned( spawnedID, spawnedChoice );
			}

			if( returnObjVariable != null ) {
				returnObjVariable.Value = spawnedChoice;
			}
		}
	}

	public override bool IsActionDone()
	{
		return hasChosen;
	}

	public override void DeinitializeAction( bool reset = false )
	{
		// reset forces cleanup even when despawn is off; otherwise the object survives until the
		// next InitializeAction.
		if( despawn || reset ) {
			if( spawnedChoice != null ) {
				Destroy( spawnedChoice );
				spawnedChoice = null;
			}
			if( ownSpawnedObject ) {
				StoryActionArea.ObjectDespawned( spawnedID );
			}
			ownSpawnedObject = false;
		}

		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.Hide();
		hasChosen = false;

		base.DeinitializeAction( reset );
	}
}
