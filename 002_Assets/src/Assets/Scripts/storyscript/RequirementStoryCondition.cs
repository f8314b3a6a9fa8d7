/*
 * Met when a requirement is assigned and reports itself accomplished; if none is assigned, it is
 * never met.
 */
using UnityEngine;

public class RequirementStoryCondition : StoryCondition
{
	[Tooltip("The requirement for this condition.")]
	public Requirement requirement;

	public override bool IsConditionMet()
	{
		return this.requirement != null && this.requirement.IsAccomplished();
	}
}
