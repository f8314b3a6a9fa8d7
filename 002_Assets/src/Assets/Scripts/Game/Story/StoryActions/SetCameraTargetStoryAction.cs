/*
 * On execution, replaces the farm camera's targets with this action's array. With playerIsTarget,
 * initialization first swaps that array for a single target on the active character's transform,
 * with 1.0 as its second argument.
 */
using UnityEngine;

public class SetCameraTargetStoryAction : SimpleStoryAction {

	public FarmCamera.CameraTarget[] targets;
    public bool playerIsTarget = false;

	public override void InitializeAction(bool repeated) {
		base.InitializeAction (repeated);

        if (playerIsTarget) {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (playerInfo != null) {
                // This replaces the inspector targets in the field, so they stay replaced for
                // later runs too.
                targets = new FarmCamera.CameraTarget[1];
                targets[0] = new FarmCamera.CameraTarget(playerInfo.characterObject.transform, 1.0f);
            }
        }
	}

	public override void ExecuteAction ()
	{
		base.ExecuteAction ();
		GlobalFarmManagers.instance.farmCamera.Targets = targets;
	}
}
