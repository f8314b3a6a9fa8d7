/*
 * A clickable story participant that stores a story stage and can mirror it into an Animator
 * integer. On player interaction it plays a click trigger, applies the configured condition
 * activations and variable assignments, and sends AgentPressedEvent. The Animator is looked up
 * under animatorTransform at Start. If none is found, Update retries whenever that transform's
 * child count changes, so a model attached later is picked up.
 */
using UnityEngine;

public class StoryAgent : MonoBehaviour
{
	public string id;

	public Animator animator
	{
		get
		{
			return this.agentAnimator;
		}
	}

	private Animator agentAnimator = null;

	public bool setAnimatorStoryStage = false;

	public Track[] stagePaths;

	public Transform animatorTransform;

	public IntStoryVariable.Condition[] interactActivateRequirements;
	public BoolStoryCondition[] interactActivateConditions;
	public IntStoryVariable.Assignment[] interactSetVariables;

	protected int currentStoryStage = 0;

	public int disableClickAnimationAtStage = -1;

	public string clickedTriggerName = "isClicked";

	private void Start()
	{
		if (this.animatorTransform == null)
		{
			this.animatorTransform = this.gameObject.transform;
		}
		this.agentAnimator = this.animatorTransform.GetComponentInChildren<Animator>();
	}

	/// <summary>
	/// Starts at -1 so the first Update without an Animator always retries the lookup, because a
	/// real child count is never negative.
	/// </summary>
	int lastChildCount = -1;

	private void Update()
	{
		if (this.agentAnimator == null && this.lastChildCount != this.animatorTransform.childCount)
		{
			this.lastChildCount = this.animatorTransform.childCount;
			this.agentAnimator = this.animatorTransform.GetComponentInChildren<Animator>();
		}
	}

	public void SetStoryStage(int newStage)
	{
		StoryStageUpdated(newStage);
	}

	public void StageAdvanced(int newStage)
	{
		StoryStageUpdated(newStage);
	}

	private void StoryStageUpdated(int newStage)
	{
		this.currentStoryStage = newStage;
		if (this.animator != null && this.setAnimatorStoryStage)
		{
			this.animator.SetInteger("StoryStage", this.currentStoryStage);
		}
	}

	public virtual bool IsReady()
	{
		return true;
	}

	public virtual void OnPlayerInteraction(GameObject playerObject)
	{
		Debug.Log("Interacting with: " + this.gameObject.name);
		// -1 means the click animation is never disabled. Otherwise it plays only before that
		// stage; with 3 it plays at stages 0, 1 and 2.
		if (this.disableClickAnimationAtStage == -1 || this.currentStoryStage < this.disableClickAnimationAtStage)
		{
			if (this.agentAnimator != null)
			{
				this.agentAnimator.SetTrigger(this.clickedTriggerName);
			}
		}

		bool canSetVariables = true;
		// A missing or empty requirements list lets the assignments run. One false requirement
		// skips both the condition activations and the variable assignments, but not the click
		// trigger or the message.
		if (this.interactActivateRequirements != null && this.interactActivateRequirements.Length > 0)
		{
			for (int i = 0; i < this.interactActivateRequirements.Length; i++)
			{
				if (!this.interactActivateRequirements[i].IsTrue())
				{
					canSetVariables = false;
					break;
				}
			}
		}

		if (canSetVariables)
		{
			for (int i = 0; i < this.interactActivateConditions.Length; i++)
			{
				if (this.interactActivateConditions[i] != null)
				{
					this.interactActivateConditions[i].Activate(false);
				}
			}

			for (int i = 0; i < this.interactSetVariables.Length; i++)
			{
				if (this.interactSetVariables[i] != null)
				{
					this.interactSetVariables[i].Assign();
				}
			}
		}

		this.gameObject.SendMessage("AgentPressedEvent", playerObject, SendMessageOptions.DontRequireReceiver);
	}
}
