/*
 * Base for story conditions. Each condition tracks the story actions waiting on it, and a static
 * list holds every condition between InitializeCondition and DeinitializeCondition. The static
 * queries filter that list by waiting actions and by type. They can also keep only conditions that
 * are unmet but would let a waiting action proceed if they became true. IsActionReady decides that
 * by checking the action's other prerequisites. Subclass overrides of initialize or deinitialize
 * must call the base method, or the static list falls out of step.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A story condition is in between two story actions and merely evaluates to true or false.
/// </summary>
public abstract class StoryCondition : MonoBehaviour
{
	/// <summary>
	/// Evaluates if the condition is true or not. This is the only method that trigger code should be placed.
	/// </summary>
	/// <returns>True if the condition is met and no other actions are to be performed. False if not.</returns>
	public abstract bool IsConditionMet();

	/// <summary>
	/// Gets whether this condition is active or not. This value is set by InitializeCondition().
	/// </summary>
	public bool IsActive { get; private set; }

	[Tooltip("Reset this condition with repeatable actions.")]
	public bool resetWithRepeatable = false;

	#region scheme

	[Tooltip(
		"STAY AWAY! NO REALLY. DON'T TOUCH THIS.." +
		"")]
	[SerializeField]
	Vector2 schemePosition = Vector2.zero;

	public Vector2 SchemePosition
	{
		get
		{
			return this.schemePosition;
		}
		set
		{
			this.schemePosition = value;
		}
	}

	/// <summary>The adequate color for the scheme editor link</summary>
	public virtual Color SchemeColor
	{
		get { return Color.yellow; }
	}

	#endregion

	/// <summary>
	/// These three parent fields are written only by SetParentActionArea, which compares against
	/// them to warn when one condition is wired into more than one place.
	/// </summary>
	private StoryActionArea parentActionArea = null;

	private StoryGroupAction parentActionGroup = null;

	private int parentStageIndex = -1;

	/// <summary>
	/// Holds the actions currently waiting on this condition. Duplicates are possible:
	/// StartWaitingFor adds without checking, and StopWaitingFor removes one entry per call.
	/// </summary>
	private List<StoryAction> waitingForUs = new List<StoryAction>();

	public int WaitingForCount
	{
		get
		{
			return this.waitingForUs.Count;
		}
	}

	public virtual void InitializeCondition()
	{
		this.IsActive = true;
		StoryCondition.activeConditions.Add(this);
	}

	public virtual void DeinitializeCondition()
	{
		this.IsActive = false;
		StoryCondition.activeConditions.Remove(this);
	}

	public virtual void ResetCondition()
	{
	}

	public void SetParentActionArea(StoryActionArea parent, int stageIndex, StoryGroupAction group)
	{
		// A second non-null parent triggers a warning. The message names the groups when the stage
		// index matches but the group differs, and otherwise names the stages. Either way the new
		// values replace the old ones, and passing a null parent replaces them without any
		// warning.
		if (parent != null && this.parentActionArea != null)
		{
			// We already have a parent action area? Error!
			if (group != this.parentActionGroup && stageIndex == this.parentStageIndex)
			{
				string previousActionGroupName = this.parentActionGroup != null ? this.parentActionGroup.name : "<root>";
				string newActionGroupName = group != null ? group.name : "<root>";
				Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Group: " + previousActionGroupName + " New Group: " + newActionGroupName, this);
			}
			else
			{
				Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Stage: " + this.parentStageIndex + " New Stage: " + stageIndex, this);
			}
		}

		this.parentActionArea = parent;
		this.parentStageIndex = stageIndex;
		this.parentActionGroup = group;
	}

	public virtual bool EvaluateErrors()
	{
		return false;
	}

	public void StartWaitingFor(StoryAction action)
	{
		this.waitingForUs.Add(action);
	}

	public void StopWaitingFor(StoryAction action)
	{
		this.waitingForUs.Remove(action);
	}

	/// <summary>
	/// Shared by all instances. A condition initialized twice without deinitializing is listed
	/// twice, because Remove drops only one occurrence.
	/// </summary>
	static List<StoryCondition> activeConditions = new List<StoryCondition>();

	/// <summary>
	/// Unlike the active queries, these search the scene with FindObjectsOfType and return
	/// conditions whether initialized or not.
	/// </summary>
	public static StoryCondition[] GetAllConditions()
	{
		return FindObjectsOfType<StoryCondition>();
	}

	public static T[] GetAllConditions<T>() where T : StoryCondition
	{
		return FindObjectsOfType<T>();
	}

	public static StoryCondition[] GetActiveAreaConditions()
	{
		return StoryCondition.activeConditions.ToArray();
	}

	public static T[] GetActiveAreaConditions<T>() where T : StoryCondition
	{
		List<T> conditionList = new List<T>();
		foreach (StoryCondition condition in StoryCondition.activeConditions)
		{
			if (condition is T)
			{
				conditionList.Add(condition as T);
			}
		}
		return conditionList.ToArray();
	}

	public static StoryCondition[] GetActiveConditions()
	{
		List<StoryCondition> conditionList = new List<StoryCondition>();
		foreach (StoryCondition condition in StoryCondition.activeConditions)
		{
			if (condition.WaitingForCount > 0)
			{
				conditionList.Add(condition);
			}
		}
		return conditionList.ToArray();
	}

	public static T[] GetActiveConditions<T>() where T : StoryCondition
	{
		List<T> conditionList = new List<T>();
		foreach (StoryCondition condition in StoryCondition.activeConditions)
		{
			if (condition.WaitingForCount > 0 && condition is T)
			{
				conditionList.Add(condition as T);
			}
		}
		return conditionList.ToArray();
	}

	/// <summary>
	/// Keeps active conditions that are awaited and still unmet but would let at least one waiting
	/// action proceed if they became true, that is, the conditions currently holding something
	/// back.
	/// </summary>
	public static StoryCondition[] GetActiveAndReadyConditions()
	{
		List<StoryCondition> conditionList = new List<StoryCondition>();
		foreach (StoryCondition condition in StoryCondition.activeConditions)
		{
			if (condition.WaitingForCount > 0 && !condition.IsConditionMet() && IsAnyActionReady(condition))
			{
				conditionList.Add(condition);
			}
		}
		return conditionList.ToArray();
	}

	public static T[] GetActiveAndReadyConditions<T>() where T : StoryCondition
	{
		List<T> conditionList = new List<T>();
		foreach (StoryCondition condition in StoryCondition.activeConditions)
		{
			if (condition.WaitingForCount > 0 && condition is T && !condition.IsConditionMet() && IsAnyActionReady(condition))
			{
				conditionList.Add(condition as T);
			}
		}
		return conditionList.ToArray();
	}

	protected static bool IsAnyActionReady(StoryCondition condition)
	{
		for (int i = 0; i < condition.waitingForUs.Count; i++)
		{
			if (StoryCondition.IsActionReady(condition.waitingForUs[i], condition))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// An action is ready when its action prerequisites pass and every waited-on condition other
	/// than exceptCondition is met. With waitForAnyAction, the first done action stops the loop,
	/// and failure comes only when the last one is not done. For example, [A not done, B done]
	/// reaches B and passes, and [A done, B not done] stops at A and passes. Without that flag, any
	/// unfinished action fails, and an empty list passes.
	/// </summary>
	private static bool IsActionReady(StoryAction action, StoryCondition exceptCondition)
	{
		for (int i = 0; i < action.waitForActions.Length; i++)
		{
			bool done = action.waitForActions[i].IsActionDone();
			if (!done && (!action.waitForAnyAction || i == action.waitForActions.Length - 1))
			{
				return false;
			}

			if (done && action.waitForAnyAction)
			{
				break;
			}
		}

		for (int i = 0; i < action.waitForConditions.Length; i++)
		{
			if (action.waitForConditions[i] != exceptCondition && !action.waitForConditions[i].IsConditionMet())
			{
				return false;
			}
		}

		return true;
	}
}
