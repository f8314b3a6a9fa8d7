/*
 * Spawns one display toy per character slot at startup, then lets the player pick a character by
 * tapping a toy or player (OnGUIHit) or by a scan event (OnNFCInput); both routes end in
 * StartPlaying. The arrays toyTypes, toyPrefabs, toyLocations, spawnedToys and attachedPlayers are
 * parallel and share one index, and currentToyIndex marks the slot whose player is active. The
 * first pick of a slot builds a player from playerPrefab around the toy and walks it to
 * selectedSpot. Later picks reuse that player and send the previously active one back to its toy's
 * home location. isBusy stays true until a coroutine sees the walk state end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Toys;

public class CharacterSelection : RalvonexNFC
{
	private const string AnalyticSelectCharacter = "SelectCharacter:";

	/// <summary>
	/// These three arrays are read with the same index; Awake loops over toyPrefabs.Length, so
	/// toyTypes and toyLocations need at least that many entries.
	/// </summary>
	public ToyType[] toyTypes;
	public GameObject[] toyPrefabs;
	public Transform[] toyLocations;

	public GameObject playerPrefab;
	public Transform selectedSpot;
	public Transform selectedLookTransform;

	public bool autoSelectAtStart = false;

	/// <summary>
	/// Last type that StartPlaying accepted; it starts at the enum's default value, and OnGUIHit
	/// ignores taps on this same type.
	/// </summary>
	private ToyType selectedToyType;

	private GameObject[] spawnedToys;
	/// <summary>
	/// One player per slot, null until that slot is first selected; after that the same player is
	/// reused rather than created again.
	/// </summary>
	private FarmPlayer[] attachedPlayers;

	/// <summary>
	/// -1 means nothing has been selected yet, so StartPlaying has no previous player to send home.
	/// </summary>
	private int currentToyIndex = -1;

	private bool isBusy = false;
	public bool IsBusy { get { return isBusy; } }

	private void Awake()
	{
		// Both arrays are sized by prefab count; slots whose type is not a character stay null,
		// and StartPlaying treats a null spawned toy as not found.
		spawnedToys = new GameObject[toyPrefabs.Length];
		attachedPlayers = new FarmPlayer[toyPrefabs.Length];

		for (int i = 0;i < toyPrefabs.Length;i++)
		{
			if (ToyHelper.IsToyCharacter(toyTypes[i]))
			{
				attachedPlayers[i] = null;

				GameObject toy = Instantiate(toyPrefabs[i], toyLocations[i].position, toyLocations[i].rotation);
				// Parenting under this object means Disable hides the display toys along with it.
				toy.transform.parent = transform;
				// Instantiate appends "(Clone)" to names; restoring the prefab name matters
				// because OnGUIHit parses object names into ToyType values.
				toy.name = toyPrefabs[i].name;

				spawnedToys[i] = toy;

				var shadow = toy.GetComponent<Shadow>();
				if (shadow != null)
				{
					// Display toys start with realtime shadows off; SetPlayerAnimations turns them
					// on once a toy becomes an avatar.
					shadow.DeactivateRealtime();	
				}
			}
		}
	}

	private void Start()
	{
		if (autoSelectAtStart)
		{
			var toyTypesList = new List<ToyType>();

			for (int i = 0;i < toyTypes.Length;i++)
			{
				if (ToyHelper.IsToyCharacter(toyTypes[i]))
				{
					toyTypesList.Add(toyTypes[i]);
				}
			}

			// The integer Random.Range excludes its upper bound, so with 3 character types
			// randomIndex is 0, 1 or 2.
			int randomIndex = Random.Range(0, toyTypesList.Count);
			var toyType = toyTypesList[randomIndex];

			StartPlaying(toyType);
		}
	}

	public void Enable()
	{
		gameObject.SetActive(true);
	}

	public void Disable()
	{
		gameObject.SetActive(false);
	}

	private bool StartPlaying(ToyType toyType)
	{
		// This checks the component's enabled flag, not whether the GameObject is active.
		if (!enabled)
		{
			return false;
		}

		GameObject foundToy = null;
		int foundToyIndex = -1;
		// The first matching slot wins, so a type listed twice only ever uses its earlier slot.
		for (int i = 0;i < toyTypes.Length;i++)
		{
			if (toyTypes[i] == toyType)
			{
				foundToy = spawnedToys[i];
				foundToyIndex = i;
				break;
			}
		}

		if (foundToy == null)
		{
			Debug.LogWarning("Unable to start playing with non-existant toy: " + toyType);
			return false;
		}

		// The previously active player is reparented under this object, its toy goes back to
		// display mode, and it path-finds to that toy's home location, then idles with that
		// location's rotation.
		if (currentToyIndex != -1)
		{
			attachedPlayers[currentToyIndex].transform.parent = transform;

			ResetPlayerAnimations(spawnedToys[currentToyIndex]);

			Vector3 oldToyPosition = toyLocations[currentToyIndex].position;
			Quaternion oldToyRotation = toyLocations[currentToyIndex].rotation;

			FarmPlayerIdle idleState = new FarmPlayerIdle(oldToyRotation);
			attachedPlayers[currentToyIndex].stateMachine.SetNewState(new FarmPlayerPathFind(oldToyPosition, idleState, true));
		}

		currentToyIndex = foundToyIndex;

		if (attachedPlayers[foundToyIndex] == null)
		{
			GameObject newPlayerObj = Instantiate(playerPrefab, foundToy.transform.position, foundToy.transform.rotation);
			// The toy becomes the player's child so it moves as the avatar; the player itself is
			// then detached to the scene root.
			foundToy.transform.parent = newPlayerObj.transform;

			newPlayerObj.transform.parent = null;

			var tracker = newPlayerObj.GetComponent<GroundTracker>();
			if (tracker != null)
			{
				// Walk events on the toy are pointed at the new player's ground tracker.
				var events = foundToy.GetComponent<UnitWalkEvents>();
				events.groundTracker = tracker;
			}

			var soundEvents = foundToy.GetComponent<PlayerSounds>();
			if (soundEvents != null && soundEvents.selectSound != null)
			{
				GlobalCustomSound.PlayClipAtPoint(soundEvents.selectSound, foundToy.transform.position, 1, 10, 250, 93, 1, "global");
			}

			SetPlayerAnimations(foundToy);

			FarmPlayer player = newPlayerObj.GetComponent<FarmPlayer>();
			attachedPlayers[foundToyIndex] = player;

			player.avatar.current = foundToy;
			player.OnAvatarAttach();

			var playerMan = GlobalFarmManagers.instance.playerManager;
			playerMan.OnCharacterToySpawned(toyType, newPlayerObj);

			// Walk to selectedSpot, then idle facing selectedLookTransform; isBusy stays raised
			// until WaitForCharacterMove sees the path-find state end.
			FarmPlayerIdle idleState = new FarmPlayerIdle(selectedLookTransform);
			player.stateMachine.SetNewState(new FarmPlayerPathFind(selectedSpot.position, idleState, true));

			isBusy = true;
			StartCoroutine(WaitForCharacterMove(player));
		}
		else
		{
			FarmPlayer player = attachedPlayers[foundToyIndex];
			player.transform.parent = null;

			var playerMan = GlobalFarmManagers.instance.playerManager;
			// changedToy is true when no character is active or the active one is another object;
			// only then are animations, the sound and the walk repeated. Otherwise only the active
			// character is set again.
			bool changedToy = (playerMan.GetCurrentActiveCharacter() == null || playerMan.GetCurrentActiveCharacter().characterObject != player.gameObject);
			playerMan.SetCurrentActiveCharacter(toyType);

			if (changedToy)
			{
				SetPlayerAnimations(foundToy);
				player.OnAvatarAttach();

				var soundEvents = foundToy.GetComponent<PlayerSounds>();
				if (soundEvents != null && soundEvents.selectSound != null)
				{
					GlobalCustomSound.PlayClipAtPoint(soundEvents.selectSound, foundToy.transform.position, 1, 10, 250, 93, 1, "global");
				}

				FarmPlayerIdle idleState = new FarmPlayerIdle(selectedLookTransform);
				player.stateMachine.SetNewState(new FarmPlayerPathFind(selectedSpot.position, idleState, true));

				isBusy = true;

				StartCoroutine(WaitForCharacterMove(player));
			}
		}

		return true;
	}

	private IEnumerator WaitForCharacterMove(FarmPlayer player)
	{
		// Polls once per frame; any move out of the path-find state, not only arrival, clears
		// isBusy.
		while (player.stateMachine.In<FarmPlayerPathFind>())
		{
			yield return null;
		}

		isBusy = false;
	}

	private void OnGUIHit(GameObject obj)
	{
		if (!enabled)
		{
			return;
		}

		ToyType toyType = ToyType.Unknown;

		var obj2 = obj;
		
		var player = obj2.GetComponent<FarmPlayer>();
		if (player != null)
		{
			// A tapped player is resolved through its avatar toy's name, which Awake set to the
			// prefab name; parsing ignores case.
			string name = player.avatar.current.name.ToUpper();
			toyType = (ToyType)System.Enum.Parse(typeof(ToyType), name, true);
		}
		else 
		{
			string name = obj2.name.ToUpper();
			// Objects whose name is not a ToyType name are ignored by returning from the catch.
			try
			{
				toyType = (ToyType)System.Enum.Parse(typeof(ToyType), name, true);
			}
			catch
			{
				return;
			}
		}

		// selectedToyType changes only when StartPlaying accepts the type.
		if (toyType != selectedToyType)
		{
			if (StartPlaying(toyType))
			{
				selectedToyType = toyType;
			}
		}
	}

	protected override void OnNFCInput(RalvonexNFC.ScanEvent ev)
	{
		if (!enabled)
		{
			return;
		}

		var toyType = ev.toyType;

		// Scans are filtered to character types before selection and, unlike taps, are not
		// compared with selectedToyType.
		if (toyType != ToyType.Unknown && ToyHelper.IsToyCharacter(toyType))
		{
			if (StartPlaying(toyType))
			{
				selectedToyType = toyType;
			}
		}
	}

	/// <summary>
	/// Switches a toy from display to avatar mode: random animation and sound off,
	/// PlayerAnimationControl added if missing and bound to the toy's Animator, realtime shadow on,
	/// and the parent's TapLayer unpaused. ResetPlayerAnimations undoes all of this except the
	/// added control.
	/// </summary>
	private void SetPlayerAnimations(GameObject toy)
	{
		var randomAnim = toy.GetComponent<ToyRandomAnimation>();
		if (randomAnim != null)
		{
			randomAnim.enabled = false;
		}

		var randomSound = toy.GetComponent<ToyRandomSound>();
		if (randomSound != null)
		{
			randomSound.enabled = false;
		}

		var control = toy.GetComponent<PlayerAnimationControl>();
		if (control == null)
		{
			control = toy.AddComponent<PlayerAnimationControl>();
			control.animator = toy.GetComponent<Animator>();
		}

		var shadow = toy.GetComponent<Shadow>();
		if (shadow)
		{
			shadow.ActivateRealtime();
		}

		// The toy's parent is read here, which is the player object at each call in StartPlaying,
		// so the toy must already be parented.
		var tapLayer = toy.transform.parent.GetComponent<TapLayer>();
		if (tapLayer != null)
		{
			tapLayer.paused = false;
		}
	}

	private void ResetPlayerAnimations(GameObject toy)
	{
		var randomAnim = toy.GetComponent<ToyRandomAnimation>();
		if (randomAnim != null)
		{
			randomAnim.enabled = true;
		}

		var randomSound = toy.GetComponent<ToyRandomSound>();
		if (randomSound != null)
		{
			randomSound.enabled = true;
		}

		var shadow = toy.GetComponent<Shadow>();
		if (shadow)
		{
			shadow.DeactivateRealtime();
		}

		var tapLayer = toy.transform.parent.GetComponent<TapLayer>();
		if (tapLayer != null)
		{
			tapLayer.paused = true;
		}
	}
}
