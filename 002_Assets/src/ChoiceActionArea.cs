/*
 * Presents a set of choices, each linking to a next area with an icon, and routes the player to
 * the chosen one. On entry it aims the farm camera at a fixed point and target, snaps camera and
 * player when fast-forwarding, then either picks skipChoiceIndex at once when the skip requirement
 * is met or shows the choices HUD with ItemChosen as callback. ItemChosen sets NextArea, hides the
 * HUD and advances; exiting also hides the HUD and re-enables the right arrow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This Action Area represents a choice the player can make which 
/// </summary>
public class ChoiceActionArea : PlayerActionArea
{
	[System.Serializable]
	public class Choice
	{
		[Tooltip("The area to navigate to if this choice is chosen.")]
		public PlayerActionArea area;
		[Tooltip("The icon to use for this choice.")]
		public Sprite icon;
	}

	public Choice[] choices;
	[Tooltip("The requirement to skip this choice.")]
	[SerializeField] Requirement skipRequirement;
	[Tooltip("The choice index if above requirement is accomplished.")]
	[SerializeField] int skipChoiceIndex; //The choice
	[Tooltip("Transform there the HUD should appear.")]
	[SerializeField] Transform promtTransform = null;
	[Tooltip("Screen Space Offset of the HUD.")]
	[SerializeField] Vector2 promtScreenSpaceOffset;
	[Tooltip("Viewport Offset of the HUD.")]
	[SerializeField] Vector2 promtViewportOffset;
	[Tooltip("Sound to be played when a selection is made.")]
	[SerializeField] AudioClip choiceSound = null;


	[Tooltip("The camera position.")]
	public Transform cameraPoint;
	[Tooltip("The camera target position.")]
	public Transform cameraTarget;
	
	protected override void OnEnterArea(bool fromPrevious, bool fastForward)
	{
		InitializeCamera();
		
		if(fastForward)
		{
			SnapCameraInstant();
			SnapPlayerInstant();
		}
		
		// When the requirement is accomplished the HUD is never shown and the right arrow is left
		// as it was.
		if(skipRequirement != null && skipRequirement.IsAccomplished())
		{
			ItemChosen(skipChoiceIndex);
			return;
		}

		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		
		//Choices initialization.
		Sprite[] icons = new Sprite[choices.Length];
		for (int i = 0; i < choices.Length; ++i) 
		{	icons[i] = choices[i].icon; }
		
		choicesHud.SetIcons(icons, null, null, false);
		choicesHud.SetPosition(promtTransform.position, promtScreenSpaceOffset, promtViewportOffset);
		choicesHud.DisplayChoices(ItemChosen);
		AreaControlsGUIController.instance.rightArrowAvailable = false;
	}

	void ItemChosen(int index)
	{
		// An out-of-range index, such as 3 with three choices, only logs an error; NextArea keeps
		// its previous value and is still entered if it is not null.
		if(index >=0 && index < choices.Length) 
		{	
			NextArea = choices[index].area; 
            if(choiceSound != null)
                GlobalCustomSound.Play2DClip(choiceSound, Vector3.zero, 1f, "global");
        }
		else 
		{	Debug.LogError("A choice outside of the range was choosed: " + index); }
		
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		// Listeners are removed and the HUD hidden before advancing to the next area.
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();
		
		if(NextArea != null)
			EnterNextArea(false);
	}

	protected override IEnumerator OnExitArea (bool toNext)
	{
		ChoicesHudGUIController choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();

		AreaControlsGUIController.instance.rightArrowAvailable = true;
		yield break;
	}
	
	void InitializeCamera()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		
		GameSettings.CameraSetting = GameSettings.CameraMode.ZONES; 
		farmCamera.CameraControlNodes = new Transform[1];
		farmCamera.CameraControlNodes[0] = cameraPoint;
		farmCamera.OverrideControlNodes = false;
		farmCamera.Targets = new FarmCamera.CameraTarget[1];
		farmCamera.Targets[0] = new FarmCamera.CameraTarget(cameraTarget, 1);
		farmCamera.OverrideSettings(null);
	}
	
	void SnapCameraInstant()
	{
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		farmCamera.ResetSmoothingParameters();
		// The camera only moves when cameraPoint is set, and only turns when cameraTarget is set
		// as well.
		if(cameraPoint != null) 
		{
			farmCamera.transform.position = cameraPoint.transform.position;
			if(cameraTarget != null)
				farmCamera.transform.rotation = Quaternion.LookRotation(cameraTarget.position - cameraPoint.position);
		}
	}
	
	void SnapPlayerInstant()
	{
		bool found = false;
		Vector3 point = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		
		// The player goes to the previous area's end position; failing that, to the start position
		// of the first choice area that reports one. If none is found the player is not moved.
		if(PreviousArea != null && PreviousArea.GetEndPosition(false, out point, out rot)) { found = true; }
		if(!found){
			for(int i = 0; i < choices.Length; ++i) {
				if(choices[i].area != null && choices[i].area.GetEndPosition(true, out point, out rot)) 
				{
					found = true;
					break;
				}
			}
		}
		
		if(found) 
		{
			PlayerManager playerManager = GlobalFarmManagers.instance.playerManager;
			PlayerManager.SpawnedCharacterInfo info = playerManager.GetCurrentActiveCharacter();
			// With no active character nothing is teleported.
			if(info != null) 
			{
				FarmPlayer p = info.characterObject.GetComponent<FarmPlayer>();
				p.TeleportToGround(point, rot);
			}
		} 
	}
	
	public override void EnterArea (bool teleported)
	{
		base.EnterArea(teleported);
		if(teleported) 
		{
			SnapCameraInstant();
			SnapPlayerInstant();
		}
	}
}
