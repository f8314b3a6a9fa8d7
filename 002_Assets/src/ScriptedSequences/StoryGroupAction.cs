using UnityEngine;

// A story action that groups together a set of action to complete. The group
// can specify a set of actions that can be optional to progress the story.
public class StoryGroupAction : StoryAction
{
	[Tooltip("If we allow to abort an already executing group when it's optional.")]
	public bool allowOptionalAbort = false;
	[Tooltip("The group stage.")]
    public StoryActionArea.StoryStage groupStage;
	
	// Internal representation to know if this group has finished all its
	// stages and conditions.
	private bool allActionsDone = false;
	// Set to true if anything in this group attempted to execute. This is
	// not the same as "executed", as the conditions might not have been
	// met.
	private bool anythingExecuting;
	// Set to true as soon as the first Update has completed.
	private bool hasRunOneUpdate;
	
	//
	// Properties
	//

	public override bool ActionBlocking
	{
		// allowOptionalAbort disables blocking entirely. A required group always blocks. An
		// optional group blocks once any child has executed, and also while it is active but
		// before its first Update, so it is not skipped before its children get a chance to run.
		get { return !allowOptionalAbort && (!isOptional || anythingExecuting || (ActionActive && !hasRunOneUpdate)); }
	}
	
	public bool IsAnythingExecuting
	{
		get { return anythingExecuting; }
	}
	
	public override Color SchemeColor { get { return new Color(1f, 0.11f, 0.57f); } }
	
	//
	// Functions
	//

	public override void InitializeAction(bool repeated)
	{
		allActionsDone = false;
		anythingExecuting = false;
		hasRunOneUpdate = false;
		// The stage is initialized with this group as its owner, reusing the parent area and stage
		// index.
		groupStage.Initialize(parentActionArea, parentStageIndex, this, repeated);
	}
	
	public override void DeinitializeAction(bool reset = false)
	{
		allActionsDone = false;
		anythingExecuting = false;
		hasRunOneUpdate = false;
		groupStage.Deinitialize();
		base.DeinitializeAction(reset);
	}
	
	/// <summary>
	/// This only resets state. The stage itself is driven from Update through UpdateStage.
	/// </summary>
	public override void ExecuteAction()
	{
		allActionsDone = false;
		anythingExecuting = false;
		hasRunOneUpdate = false;
	}
	
	public override void FinalizeAction(bool forced)
	{
		groupStage.FinalizeActions(forced);
		base.FinalizeAction(forced);
	}
	
	protected void Update()
	{
		// Once every stage action and condition is done, Update stops touching the stage.
		if (ActionActive && !allActionsDone)
		{
			hasRunOneUpdate = true;
			allActionsDone = StoryActionArea.UpdateStage(groupStage);
		
			// Is anything executing in this group?
			if (!anythingExecuting)
			{
				for (int i = 0; i < groupStage.stageActions.Count; i++)
				{
					if (groupStage.stageActions[i] != null && groupStage.stageActions[i].ActionWasExecuted)
					{
						anythingExecuting = true;
						break;
					}
				}
			}
			
			// Automatically finalize when we're done.
			if (allActionsDone)
			{
				// Children are finalized non-forced as soon as the stage reports done, without
				// waiting for FinalizeAction.
				groupStage.FinalizeActions(false);
			}
		}
	}
	
	public override bool IsActionDone()
	{
		return allActionsDone;
	}
	
	/// <summary>
	/// Clears the executing flag and cascades the reset to every non-null child action.
	/// </summary>
	public override void ResetExecute()
	{
		anythingExecuting = false;
		for (int i = 0; i < groupStage.stageActions.Count; i++)
		{
			if (groupStage.stageActions[i] != null)
			{
				groupStage.stageActions[i].ResetExecute();
			}
		}
		base.ResetExecute();
	}
	
	/// <summary>
	/// A null child action or condition counts as an error, as does any child reporting one.
	/// </summary>
	public override bool EvaluateErrors()
	{
		if (base.EvaluateErrors())
			return true;
		
		for (int i = 0; i < groupStage.stageActions.Count; i++)
		{
			if (groupStage.stageActions[i] == null || groupStage.stageActions[i].EvaluateErrors())
				return true;
		}
		for (int i = 0; i < groupStage.stageConditions.Count; i++)
		{
			if (groupStage.stageConditions[i] == null || groupStage.stageConditions[i].EvaluateErrors())
				return true;
		}
		
		return false;
	}
	
	public override string ToString()
	{
		return string.Format("{0} - Status: {1}", name, (ActionActive ? (anythingExecuting ? "Executing" : "Idling") : "Waiting"));
	}
}
