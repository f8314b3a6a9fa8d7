using UnityEngine;

//enables and disables components and the collider. yeah.

/// <summary>
/// Enables or disables a component, a collider and a game object.
/// </summary>
public class EnableDisableStoryAction : SimpleStoryAction
{
	/// <summary>
	/// The component object in the action stuff.
	/// </summary>
	public Behaviour component;
	/// <summary>
	/// The collider to enable or disable.
	/// </summary>
	public Collider collider;
	/// <summary>
	/// The game object.
	/// </summary>
	public GameObject gameObj;
	/// <summary>
	/// The enable or disable flag.
	/// </summary>
	public bool enableOrDisable;

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times, all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		base.ExecuteAction();
		// Each target is optional and a null one is skipped. All targets that are set receive the
		// same flag.
		if (component != null)
			component.enabled = enableOrDisable;
		if (collider != null)
			collider.enabled = enableOrDisable;
		// Deactivating the object also stops every Behaviour on it, whatever its enabled flag
		// says.
		if (gameObj != null)
			gameObj.SetActive(enableOrDisable);
	}
}
