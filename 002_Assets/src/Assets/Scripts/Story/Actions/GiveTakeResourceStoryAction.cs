using UnityEngine;

/// <summary>
/// Gives or takes resources from the player.
/// </summary>
public class GiveTakeResourceStoryAction : SimpleStoryAction
{
	/// <summary>
	/// The resource value.
	/// </summary>
	[Tooltip("The value to give (positive value) or take (negative value).")]public int resourceValue = 0;
	/// <summary>
	/// The name of the resource.
	/// </summary>
	[Tooltip("The name of the resource.")]public string resourceName = string.Empty;
	/// <summary>
	/// The minimum value for the resource.
	/// </summary>
	[Tooltip("The minimum value for the resource.")]public int minResourceValue = int.MinValue;
	/// <summary>
	/// The maximum value for the resource.
	/// </summary>
	[Tooltip("The maximum value for the resource.")]public int maxResourceValue = int.MaxValue;
	
	public override void ExecuteAction()
	{
		base.ExecuteAction();
		// A positive value gives and a negative value takes. The min and max are passed along as
		// bounds for the resulting amount.
		GameResources.AddResource(resourceName, resourceValue, minResourceValue, maxResourceValue);
		// The resources are saved right after every change.
		GameResources.SaveResources();
	}
}
