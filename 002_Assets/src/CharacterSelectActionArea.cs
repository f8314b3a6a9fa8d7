/*
 * Runs the character-selection area: entering enables listed objects, fixes the farm camera on a
 * control point and target, turns on GUI hints, prepares the next two areas and enables the
 * selection; leaving fades out, then disables the selection and listed objects. EnterNextArea may
 * instead teleport back to the area named by Map.lastAreaKey. forceLeave, set by a forced leave,
 * skips the fade until AfterExitArea clears it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CharacterSelectActionArea : PlayerActionArea
{
	public CharacterSelection characterSelection; // Contains the character select logic
	public Transform cameraControlPoint;
	public Transform CameraTarget;
	public GameObject[] enableWhenEnter; // things that are enabled when entering this area
	public GameObject[] disableWhenLeave; // things that are disabled when leaving this area
	public bool instantCameraSnap = true;
	bool forceLeave;

	public override bool IsMajor
	{
		get {
			return true;
		}
	}

	public override bool IsBusy
	{
		get {
			return base.IsBusy || characterSelection.IsBusy;
		}
	}

	// Awake messages are recieved the first time this GameObject becomes active
	void Awake()
	{
		// Selection stays disabled until OnEnterArea enables it.
		characterSelection.Disable ();
	}

	public override void EnterArea (bool teleported)
	{
		base.EnterArea (teleported);

		// If teleported, instantly position for camera
		if (teleported) {
			// On teleport the camera jumps to the control point facing the target, with smoothing
			// reset so it does not glide from its old pose.
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			farmCamera.ResetSmoothingParameters();
			farmCamera.transform.position = cameraControlPoint.position;
			farmCamera.transform.rotation = Quaternion.LookRotation(CameraTarget.position - cameraControlPoint.position);
		}
	}
	
	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		// enable the set of things needed when entering this area
		for (int index = 0; index < enableWhenEnter.Length; index++)
		{
			GameObject go = enableWhenEnter[index];
			if(go != null && !go.activeSelf)
				go.SetActive(true);
		}

		// set up camera
		GameSettings.CameraSetting = GameSettings.CameraMode.ZONES;
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		// The camera gets one target at weight 1 and one control node, replacing any earlier
		// arrays.
		farmCamera.Targets = new FarmCamera.CameraTarget[1];
		farmCamera.Targets[0] = new FarmCamera.CameraTarget(CameraTarget, 1.0f);
		farmCamera.OverrideControlNodes = false;
		farmCamera.CameraControlNodes = new Transform[1];
		farmCamera.CameraControlNodes[0] = cameraControlPoint;

		if(instantCameraSnap)
		{
			farmCamera.ResetSmoothingParameters();
			farmCamera.transform.position = cameraControlPoint.position;
			farmCamera.transform.rotation = Quaternion.LookRotation(CameraTarget.position - cameraControlPoint.position);
		}

		// Set up gui stuff
		if(StorytimeGUIController.instance.Parents != null)
		{
			StorytimeGUIController.instance.Parents.buttonAvailable = true;
		}
		AreaControlsGUIController.instance.pulsateRightArrow = true;

		// prepare the next area(s)
		if(NextArea != null)
		{
			NextArea.PrepareArea();
			if(NextArea.NextArea != null)
			{
				NextArea.NextArea.PrepareArea();
			}
		}

		GUIParentLayerController parentInstance = GUIParentLayerController.GetInstance();
		if(parentInstance != null)
		{
			parentInstance.buttonAvailable = true;
		}
		// and enable character select!
		characterSelection.Enable ();
	}

	public override void EnterNextArea(bool fastForward = false)
	{
		Map map = GlobalFarmManagers.instance.map;
		// Going back only happens when a map exists and the key is set and is neither "intro" nor
		// "start"; if TeleportKey returns false, the normal next-area path runs.
		if (map != null && !string.IsNullOrEmpty(Map.lastAreaKey)
			&& !string.Equals(Map.lastAreaKey, "intro") && !string.Equals(Map.lastAreaKey, "start"))
		{
			if (map.TeleportKey(Map.lastAreaKey)) //No fastforward, no fade.
			{
				return;
			}
		}
		base.EnterNextArea(fastForward);
	}

	protected override IEnumerator OnExitArea(bool toNext)
	{
		if(StorytimeGUIController.instance.Parents != null)
		{
			StorytimeGUIController.instance.Parents.buttonAvailable = false;
		}

		AreaControlsGUIController.instance.pulsateRightArrow = false;

		// A forced leave skips the fade; otherwise, if FadeOut returns true, the coroutine waits
		// frame by frame until ScreenFade reports faded.
		if (!forceLeave && ScreenFade.FadeOut(0.5f))
		{
			while(!ScreenFade.IsFaded)
				yield return null;
		}

		GUIParentLayerController parentInstance = GUIParentLayerController.GetInstance();
		if(parentInstance != null)
		{
			parentInstance.buttonAvailable = false;
		}
	}

	protected override void AfterExitArea ()
	{
		characterSelection.Disable ();

		// disable all these things when leaving this area
		for(int index = 0; index < disableWhenLeave.Length; index++) {
			GameObject go = disableWhenLeave[index];
			if(go != null && go.activeSelf) {
				go.SetActive(false);
			}
		}
		// Cleared here so the next normal exit fades again.
		forceLeave = false;

		base.AfterExitArea ();
	}

	protected override void OnForceLeaveArea(bool toNext, bool reset)
	{
		forceLeave = true;
		base.OnForceLeaveArea (toNext, reset);
	}

	public Toys.ToyType CurrentSelectedToy()
	{
		// Get current character
		PlayerManager.SpawnedCharacterInfo info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		// Without an active character, ToyTodd is returned as the default.
		if(info == null) return Toys.ToyType.ToyTodd;

		Toys.ToyType id = info.characterType;

		return id;
	}
	
	public override bool GetEndPosition (bool start, out Vector3 position, out Quaternion rotation)
	{
		// Both start and end requests get the selection's selected spot, and the position is
		// always reported as found.
		position = characterSelection.selectedSpot.position;
		rotation = characterSelection.selectedSpot.rotation;
		return true;
	}
}
