/*
 * Replaces the scene skybox in RenderSettings when executed and puts back the first skybox it
 * replaced on initialization, and on deinitialization when resetAtDeinit is set.
 */
using UnityEngine;

public class ChangeSkyboxStoryAction : SimpleStoryAction
{
	[SerializeField]
	private Material changeTo;

	[SerializeField]
	private bool resetAtDeinit;
	
	private Material originalMaterial;


	public override void InitializeAction( bool repeated )
	{
		base.InitializeAction( repeated );

		ResetSkybox();
	}

	public override void ExecuteAction()
	{
		base.ExecuteAction();

		// Only the first execution records the original, so repeated runs still restore the skybox
		// from before the action.
		if( originalMaterial == null ) {
			originalMaterial = RenderSettings.skybox;
		}
		RenderSettings.skybox = changeTo;
	}

	public override void DeinitializeAction( bool reset = false )
	{
		if( resetAtDeinit ) {
			ResetSkybox();
		}

		base.DeinitializeAction( reset );
	}

	public void ResetSkybox()
	{
		if( originalMaterial != null ) {
			RenderSettings.skybox = originalMaterial;
		}
	}
}
