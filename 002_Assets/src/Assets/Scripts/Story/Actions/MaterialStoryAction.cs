using UnityEngine;

/// <summary>
/// Action to set a renderer's material.
/// </summary>
public class MaterialStoryAction : SimpleStoryAction
{
	private Material initMaterial;

	/// <summary>
	/// The renderer.
	/// </summary>
	public Renderer		renderer;
	/// <summary>
	/// Index of the material.
	/// </summary>
	public int			materialIndex;
	/// <summary>
	/// The material.
	/// </summary>
	public Material		material;
	/// <summary>
	/// The reset at deinitialize flag.
	/// </summary>
	public bool			resetAtDeinitialize;

	/// <summary>
	/// Virtual function to invoke explicit zero (or more)
	/// times, all actable components on the instances
	/// and their respective descendants (rather than just one).
	/// Typical imaginable use cases include initializing actions
	/// multiple times based on some certain conditions and so on.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		// These checks only warn. Each step below repeats the full validity test and skips when it
		// fails.
		if (renderer == null) {
			Debug.LogWarning("MaterialStoryAction needs a renderer set!", this);
		} else if (materialIndex < 0 || materialIndex >= renderer.sharedMaterials.Length) {
			Debug.LogWarning("MaterialStoryAction has invalid material index set!", this);
		}
		if (material == null) {
			Debug.LogWarning("MaterialStoryAction needs a material set!", this);
		}
		if (renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			// The material currently in the slot is recorded for restoring. It is captured on
			// every initialize, so a repeat records whatever is there at that time.
			initMaterial = renderer.sharedMaterials[materialIndex];
		}
		
		base.InitializeAction(repeated);
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		if (renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			Material[] mats = renderer.sharedMaterials;
			mats[materialIndex] = material;
			// sharedMaterials returns a copy of the array, so the edited array must be assigned
			// back for the change to take effect.
			renderer.sharedMaterials = mats;
		}

		base.ExecuteAction();
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and the
	/// respective descendants (rather than just one, for each
	/// instance), in order to reset their action status to the
	/// standby state.
	/// </summary>
	/// <param name="reset">If set to <c>true</c> reset.</param>
	public override void DeinitializeAction(bool reset = false)
	{
		// The restore happens only when resetAtDeinitialize is set, and it uses the material
		// captured by the latest initialize.
		if (resetAtDeinitialize && renderer != null && material != null && materialIndex >= 0 && materialIndex < renderer.sharedMaterials.Length) {
			Material[] mats = renderer.sharedMaterials;
			mats[materialIndex] = initMaterial;
			renderer.sharedMaterials = mats;
		}
		base.DeinitializeAction(reset);
	}
}
