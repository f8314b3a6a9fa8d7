/*
 * Holds the map areas set in the inspector and moves the active character between them. Each Area
 * looks up its database entry once to learn whether it is always available and which area it
 * requires first. An area is visible when it or its required area is unlocked, and teleporting
 * also needs it to be owned. Teleport checks these rules, then TeleportNoCheck starts
 * TeleportPlayerRoutine, which fades out, leaves the current area, loads scene groups if the
 * target's PlayerActionArea is not loaded, places the player and enters the area before fading in.
 * isTeleporting blocks overlapping teleports, and the Save/Reset pairs snapshot and restore the
 * player and camera.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Map : MonoBehaviour
{
	// Variable to hold onto the current area, which is moved around the different areas.
	public static PlayerActionArea currentArea = null;
	public static PlayerActionArea CurrentArea
	{
		get { return currentArea; }
		set { currentArea = value; }
	}

	public static PlayerActionArea lastArea;
	public static string lastAreaKey;
	public static LeaveType lastAreaLeave;
	public static bool lastAreaDone;

	[Serializable]
	public class Area
	{
		public string areaID;
		public string areaKey;
		public string storybookKey;
		public string areaName;
		public PlayerActionArea teleportArea;
		public bool safeTeleporting;

		public Vector3 areaPosition;

		public string[] requiredGroups;

		// Helper variables and functions that are only needed in-game, not in editor.
		private bool hasCollectedDB = false; // Whether we've collected things from database or not.
		/// <summary>
		/// Stays null when the ID is not in the database; hasCollectedDB keeps the lookup and its
		/// warning to a single run.
		/// </summary>
		private ActionAreaDatabase.ActionArea dbArea = null; // Action area in database.
		private string requireAreaID;

		public bool IsUnlocked
		{
			get
			{
				// Always-available database entries count as unlocked; otherwise the story named
				// by this area's ID must be completed in the area's storybook.
				CollectDatabaseArea();

				if (dbArea != null && dbArea.IsAlwaysAvailable)
				{
					return true;
				}

				return PlayerProgression.HasCompletedStory(storybookKey, areaID);
			}
		}

		public bool IsOwned
		{
			get
			{
				return GlobalFarmManagers.instance.actionAreaDB.IsAreaPurchased(areaID);
			}
		}

		// Returns whether the previous area has been unlocked or not
		public bool IsPreviousUnlocked(Map map)
		{
			CollectDatabaseArea();

			// An area with no prerequisite, or whose prerequisite is not in this map's list,
			// counts as having its previous area unlocked.
			if (!string.IsNullOrEmpty(requireAreaID))
			{
				var previousArea = map.GetAreaID(requireAreaID);
				if (previousArea != null)
				{
					return previousArea.IsUnlocked;
				}
			}

			return true;
		}

		private void CollectDatabaseArea()
		{
			if (!hasCollectedDB)
			{
				hasCollectedDB = true;
				dbArea = GlobalFarmManagers.instance.actionAreaDB.GetArea(areaID);
				if (dbArea != null)
				{
					requireAreaID = dbArea.requireAreaID;
				}
				else
				{
					Debug.LogWarning("Unable to find area with ID [" + areaID + "] in action area DB.");
					requireAreaID = string.Empty;
				}
			}
		}
	}

	public enum LeaveType
	{
		Nothing,
		MoveNext,
		MovePrevious,
		Teleport,
		PromptTeleport
	}

	public float fadeTime = 1;
	public float fadedOutTime = 0.5f;

	public Area[] areas;

	private bool isTeleporting = false;
	public bool IsTeleporting { get { return isTeleporting; } }

	public bool IsBusy
	{
		get
		{
			// && binds tighter than ||, so this reads as (current area busy) or teleporting.
			return (CurrentArea != null && CurrentArea.IsBusy || IsTeleporting);
		}
	}

	public bool IsAtStart
	{
		get
		{
			return CurrentArea == null || CurrentArea.areaID.ID == "com.solvovex.storytime-start";
		}
	}

	// Teleportation helper functions
	public Area GetAreaID(string areaID)
	{
		// Linear search where the first match wins; a miss logs and returns null, which makes the
		// ID wrappers below return false.
		for (int i = 0;i < areas.Length;i++)
		{
			if (areas[i].areaID == areaID)
			{
				return areas[i];
			}
		}

		Debug.LogWarning("Unable to find map area with ID: " + areaID);
		return null;
	}

	public Area GetAreaKey(string areaKey)
	{
		for (int i = 0;i < areas.Length;i++)
		{
			if (areas[i].areaKey == areaKey)
			{
				return areas[i];
			}
		}

		Debug.LogWarning("Unable to find map area with key: " + areaKey);
		return null;
	}

	public int GetIndexOfArea(Area area)
	{
		if (area == null)
		{
			return -1;
		}

		for (int i = 0;i < areas.Length;i++)
		{
			if (areas[i] == area)
			{
				return i;
			}
		}

		return -1;
	}

	public Area GetCurrentPlayerArea()
	{
		if (CurrentArea == null)
		{
			return null;
		}

		if (CurrentArea.areaID.Empty)
		{
			return null;
		}

		return GetAreaID(CurrentArea.areaID.ID);
	}

	public bool CanSeeOnMapID(string areaID)
	{
		Area area = GetAreaID(areaID);
		if (area != null)
		{
			return CanSeeOnMap(area);
		}
		return false;
	}

	public bool CanSeeOnMapKey(string areaKey)
	{
		Area area = GetAreaKey(areaKey);
		if (area != null)
		{
			return CanSeeOnMap(area);
		}
		return false;
	}

	public bool CanSeeOnMap(Area area)
	{
		// For example, if A is unlocked and B requires A, B shows on the map although B itself is
		// still locked.
		return (area.IsUnlocked || area.IsPreviousUnlocked(this));
	}

	public bool CanTeleportToID(string areaID)
	{
		Area area = GetAreaID(areaID);
		if (area != null)
		{
			return CanTeleportTo(area);
		}
		return false;
	}

	public bool CanTeleportToKey(string areaKey)
	{
		Area area = GetAreaKey(areaKey);
		if (area != null)
		{
			return CanTeleportTo(area);
		}
		return false;
	}

	public bool CanTeleportTo(Area area)
	{
		return (area.IsUnlocked || area.IsPreviousUnlocked(this)) && area.IsOwned;
	}

	public bool TeleportID(string areaID, bool forced = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
	{
		Area area = GetAreaID(areaID);
		if (area != null)
		{
			return Teleport(area, forced, nextArea, resetAreas, finishCallback);
		}

		return false;
	}

	public bool TeleportKey(string areaKey, bool force = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
	{
		Area area = GetAreaKey(areaKey);
		if (area != null)
		{
			return Teleport(area, force, nextArea, resetAreas, finishCallback);
		}

		return false;
	}

	public bool Teleport(Area area, bool force = false, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
	{
		// force skips the unlock and ownership check but not the already-teleporting guard.
		if (!isTeleporting)
		{
			if (CanTeleportTo(area) || force)
			{
				return TeleportNoCheck(area, nextArea, resetAreas, finishCallback);
			}
			Debug.LogWarning("Failed to teleport to: " + area.areaID);
		}
		else
		{
			Debug.LogWarning("We are already teleporting!");
		}
		return false;
	}

	private bool waitingForSceneLoading = false;

	public bool TeleportNoCheck(Area area, bool nextArea = false, bool resetAreas = true, Action<PlayerActionArea> finishCallback = null)
	{
		if (area != null)
		{
			var playerMan = GlobalFarmManagers.instance.playerManager;

			var currChar = playerMan.GetCurrentActiveCharacter();
			if (currChar != null)
			{
				// Refused while the current area reports busy; with no current area the teleport
				// goes ahead.
				if (CurrentArea == null || !CurrentArea.IsBusy)
				{
					var playerTransform = currChar.characterObject.transform;

					StartCoroutine(TeleportPlayerRoutine(playerTransform, area, nextArea, resetAreas, finishCallback));
					return true;
				}
				else
				{
					Debug.LogWarning("The player is currently busy to teleport!");
				}
			}
			else
			{
				Debug.LogWarning("There is no player set to teleport!");
			}
		}
		else
		{
			Debug.LogWarning("Trying to teleport to null area.");
		}

		return false;
	}
	
	private IEnumerator TeleportPlayerRoutine(Transform playerTransform, Area area, bool nextArea, bool resetAreas, Action<PlayerActionArea> finishCallback)
	{
		// Set before the first yield, so a second Teleport during the fade is rejected; both exits
		// below clear it again.
		isTeleporting = true;

		while (ScreenFade.IsBusy)
		{
			yield return null;
		}

		// If the screen is already faded the fade-out is skipped; FadeOut is retried each frame
		// until it accepts, then the loop waits for the fade to finish.
		if (!ScreenFade.IsFaded)
		{
			while (!ScreenFade.FadeOut(fadeTime))
			{
				yield return null;
			}

			while (!ScreenFade.IsFaded)
			{
				yield return null;
			}
		}

		// Unparent the player
		playerTransform.parent = null;

		var currArea = CurrentArea;
		if (currArea != null)
		{
			// The current area is left before the player is moved, with resetAreas passed through.
			currArea.LeaveArea(false, resetAreas);
		}

		var farmPlayer = playerTransform.GetComponent<FarmPlayer>();
		// Forcing idle and clearing sitting, flying and emotes keeps these from carrying into the
		// new area.
		farmPlayer.stateMachine.SetNewState(new FarmPlayerIdle(null));

		farmPlayer.animationController.StopSitting();
		farmPlayer.animationController.StopFlying();
		farmPlayer.animationController.CancelEmote();
		farmPlayer.animationController.Idle();

		GlobalFarmManagers.instance.farmCamera.overrideFov = false;

		var teleportArea = area.teleportArea;

		// A null teleportArea means the target's area object is not present in any loaded scene
		// yet.
		if (teleportArea == null)
		{
			// Area is null - it may not have been loaded yet, so we start loading its scene groups.
			var rtSceneMgr = FindObjectOfType<RuntimeSceneManager>();
			if (rtSceneMgr != null)
			{
				var areaInfo = AreaManager.GetAreaInfo(area.areaName);

				List<string> requiredGroups = new List<string>();

				if (areaInfo != null)
				{
					// Loading happens only when the area info names a scene group; the map's
					// requiredGroups are then appended without duplicates.
					string loadGroupName = areaInfo.sceneGroup;
					if (!string.IsNullOrEmpty(loadGroupName))
					{
						requiredGroups.Add(loadGroupName);

						// Included required groups from Map!
						for (int i = 0;i < area.requiredGroups.Length;i++)
						{
							if (!requiredGroups.Contains(area.requiredGroups[i]))
							{
								requiredGroups.Add(area.requiredGroups[i]);
							}
						}

						Debug.Log("[Map] Loading group [" + loadGroupName + "] for teleportation.", this);

						// The load callback clears this flag, and the loop below waits one frame
						// at a time until it does.
						waitingForSceneLoading = true;
						rtSceneMgr.UpdateAndLoadGroups(() =>
							{
								waitingForSceneLoading = false;
							}, requiredGroups);

						while (waitingForSceneLoading)
						{
							yield return null;
						}

						if (area.teleportArea == null)
						{
							yield return null;
						}
					}
				}

				// If the area is still missing, the routine falls back to currArea; when that is
				// also null the null check below fades in and stops.
				if (area.teleportArea == null)
				{
					Debug.LogError("Unable to teleport, the new loaded groups did not contain the area that we needed!");
					teleportArea = currArea;
				}

				yield return null;

				if (area.teleportArea != null)
				{
					teleportArea = area.teleportArea;
				}

				Debug.Log("[Map] Finished loading group, resuming teleportation!");
			}
			else
			{
				Debug.LogError("Unable to teleport to not existing area, and no RuntimeSceneManager found.", this);
				teleportArea = currArea;
			}
		}
		else
		{
			// An already loaded area first loads its own required scenes, and the routine waits
			// for that coroutine.
			yield return StartCoroutine(teleportArea.LoadRequiredScenes());
		}

		if (teleportArea == null)
		{
			ScreenFade.FadeIn(fadeTime);
			isTeleporting = false;
			yield break;
		}

		// nextArea moves one step forward only when the target has a NextArea.
		if (nextArea)
		{
			if (teleportArea.NextArea != null)
			{
				teleportArea = teleportArea.NextArea;
			}
		}

		if (finishCallback != null)
		{
			finishCallback(teleportArea);
		}

		if (resetAreas)
		{
			StoryActionArea.ResetAllAreas();
		}

		bool hasEndPosition = false;
		Vector3 telPosition = Vector3.zero;
		Quaternion telRotation = Quaternion.identity;

		// The position is looked up on the target with true, then its PreviousArea with false,
		// then its NextArea with true; if none gives one, the player stays where it is.
		hasEndPosition = teleportArea.GetEndPosition(true, out telPosition, out telRotation);

		if (!hasEndPosition && teleportArea.PreviousArea != null)
		{
			hasEndPosition = teleportArea.PreviousArea.GetEndPosition(false, out telPosition, out telRotation);
		}

		if (!hasEndPosition && teleportArea.NextArea != null)
		{
			hasEndPosition = teleportArea.NextArea.GetEndPosition(true, out telPosition, out telRotation);
		}

		if (hasEndPosition)
		{
			playerTransform.parent = null;

			playerTransform.position = telPosition;
			playerTransform.rotation = telRotation;
		}

		teleportArea.EnterArea(true);

		// The screen stays faded for fadedOutTime seconds, then fades in over fadeTime.
		yield return new WaitForSeconds(fadedOutTime);

		ScreenFade.FadeIn(fadeTime);

		isTeleporting = false;
	}

	private Transform playerSavedParent = null;
	private Vector3 playerSavedPosition = Vector3.zero;
	private Quaternion playerSavedRotation = Quaternion.identity;

	private bool playerIsEmptyState = false;
	private bool playerIsSitting = false;

	/// <summary>
	/// Saves local position and rotation with the parent, so ResetPlayerPos must follow under the
	/// same parent for them to mean the same place.
	/// </summary>
	public void SavePlayerPos()
	{
		var playerMan = GlobalFarmManagers.instance.playerManager;
		if (playerMan != null)
		{
			var currChar = playerMan.GetCurrentActiveCharacter();
			if (currChar != null)
			{
				var playerTransform = currChar.characterObject.transform;

				playerSavedParent = playerTransform.parent;
				playerSavedPosition = playerTransform.localPosition;
				playerSavedRotation = playerTransform.localRotation;

				var farmPlayer = playerTransform.GetComponent<FarmPlayer>();
				playerIsEmptyState = (farmPlayer.stateMachine.state is FarmPlayerEmpty);

				playerIsSitting = farmPlayer.animationController.sitting;
			}
		}
	}

	public void ResetPlayerPos()
	{
		var playerMan = GlobalFarmManagers.instance.playerManager;
		if (playerMan != null)
		{
			var currChar = playerMan.GetCurrentActiveCharacter();
			if (currChar != null)
			{
				var playerTransform = currChar.characterObject.transform;
				
				var farmPlayer = playerTransform.GetComponent<FarmPlayer>();
				// The empty state and sitting are only re-applied when they were true at save
				// time; they are never cleared here.
				if (playerIsEmptyState)
				{
					farmPlayer.stateMachine.SetNewState(new FarmPlayerEmpty());
				}

				if (playerIsSitting)
				{
					farmPlayer.animationController.Sit();
				}

				playerTransform.parent = playerSavedParent;
				playerTransform.localPosition = playerSavedPosition;
				playerTransform.localRotation = playerSavedRotation;
			}
		}
	}

	private Vector3 cameraSavedPosition = Vector3.zero;
	private Quaternion cameraSavedRotation = Quaternion.identity;

	public void SaveCameraPos()
	{
		var farmCam = GlobalFarmManagers.instance.farmCamera;
		if (farmCam != null)
		{
			// World position and rotation are stored, unlike the player's local values.
			cameraSavedPosition = farmCam.transform.position;
			cameraSavedRotation = farmCam.transform.rotation;
		}
	}

	public void ResetCameraPos()
	{
		var farmCam = GlobalFarmManagers.instance.farmCamera;
		if (farmCam != null)
		{
			farmCam.transform.position = cameraSavedPosition;
			farmCam.transform.rotation = cameraSavedRotation;

			farmCam.ResetSmoothingParameters();
		}
	}
}
