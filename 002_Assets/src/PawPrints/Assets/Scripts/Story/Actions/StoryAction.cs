/*
 * Base for every story step: it waits on conditions and other actions, executes once, then reports
 * completion. The owning area calls SetParentActionArea, then InitializeAction, then
 * WaitForExecute each tick. ExecuteAction runs and ActionActive turns true once all conditions are
 * met, the waited-for actions are done and actionDelay has passed. Subclasses report completion
 * through IsActionDone. ResetExecute runs a deinitialize and initialize cycle so a repeatable
 * action can run again, and FinalizeAction stops an action from waiting.
 */
using UnityEngine;

public abstract class StoryAction : MonoBehaviour
{
    /// <summary>
    /// The value WaitResetFrames is set to each time a repeatable action executes.
    /// </summary>
    private const int ResetActionFrameWaitCount = 1;

    [Tooltip("If this action is repeatable.")]
    public bool isRepeatable = false;

    [Tooltip("If this action is optional.")]
    public bool isOptional = false;

    [Tooltip("The delay before executing this action, after all conditions are met.")]
    public float actionDelay = 0f;

    [Tooltip("The conditions to wait for before executing.")]
    public StoryCondition[] waitForConditions;

    [Tooltip("The actions to wait for before executing.")]
    public StoryAction[] waitForActions;

    [Tooltip("If we wait for at least one action, instead of all of them.")]
    public bool waitForAnyAction = false;

    private float delayTimer = 0f;

    protected StoryActionArea parentActionArea;
    protected StoryGroupAction parentActionGroup;

    // The stage index that this action is part of..
    protected int parentStageIndex = -1;

    [Tooltip("STAY AWAY! NO REALLY. DON'T TOUCH THIS..")]
    [SerializeField]
    private Vector2 schemePosition = Vector2.zero;

    private bool conditionsInitialized = false;
    private bool executedAction = false;
    public bool ActionWasExecuted { get { return executedAction; } }

    public bool ActionActive { get; set; }

    public int WaitResetFrames { get; set; }

    public virtual bool ActionBlocking
    {
        get
        {
            // Required actions always block; optional ones block only while active and repeatable.
            // For example, an optional action that is active but not repeatable gives false.
            return (!isOptional || (ActionActive && isRepeatable));
        }
    }

    public int StageIndex
    {
        get { return parentStageIndex; }
    }

    public Vector2 SchemePosition
    {
        get { return schemePosition; }
        set { schemePosition = value; }
    }

    public virtual Color SchemeColor
    {
        get { return Color.blue; }
    }

    public abstract void InitializeAction(bool repeated);
    public abstract void ExecuteAction();
    public abstract bool IsActionDone();

    public virtual void ResetExecute()
    {
        delayTimer = 0f;
        ActionActive = false;
        executedAction = false;

        // Conditions are released here, and WaitForExecute registers them again on its next call.
        StopWaitingForConditions();        

        for (int i = 0; i < waitForConditions.Length; ++i)
        {
            // Only conditions flagged resetWithRepeatable are reset; the rest keep their state
            // across repeats.
            if (waitForConditions[i].resetWithRepeatable)
            {
                waitForConditions[i].ResetCondition();
            }
        }

        DeinitializeAction(reset: true);
        InitializeAction(repeated: true);
    }

    public virtual void FinalizeAction(bool forced)
    {
        // A warning is logged when an active, non-optional action is finalized without being
        // forced.
        if (ActionActive && !forced && !isOptional)
        {
            Debug.LogWarning("Finalized action that wasn't optional. Something went terribly bad!", this);
        }

        StopWaitingForConditions();
        ActionActive = false;
    }

    public void WaitForExecute(float dt)
    {
        if (!executedAction)
        {
            // Conditions are registered on the first wait call after init or reset. They are
            // released again when the action executes, resets or is finalized.
            if (!conditionsInitialized)
            {
                conditionsInitialized = true;

                for (int i = 0; i < waitForConditions.Length; ++i)
                {
                    waitForConditions[i].StartWaitingFor(this);
                }
            }

            bool conditionsMet = true;
            for (int i = 0; i < waitForConditions.Length; ++i)
            {
                if (!waitForConditions[i].IsConditionMet())
                {
                    conditionsMet = false;
                    break;
                }
            }

            bool actionsDone = true;
            if (waitForAnyAction)
            {
                // In any-mode an empty list counts as done. The same holds in all-mode, where the
                // flag starts true.
                actionsDone = (waitForActions.Length == 0);

                for (int i = 0; i < waitForActions.Length; ++i)
                {
                    if (waitForActions[i].IsActionDone())
                    {
                        actionsDone = true;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < waitForActions.Length; ++i)
                {
                    if (!waitForActions[i].IsActionDone())
                    {
                        actionsDone = false;
                        break;
                    }
                }
            }

            bool shouldExecute = false;
            if (conditionsMet && actionsDone)
            {
                // The delay only builds up while everything is met, and time already gathered is
                // kept if a condition later drops out. For example, an actionDelay of 0.5 with
                // ticks of 0.2 executes on the third met tick, at 0.6.
                if (delayTimer < actionDelay)
                {
                    delayTimer += dt;
                }

                shouldExecute = delayTimer >= actionDelay;
            }

            if (shouldExecute)
            {
                StopWaitingForConditions();

                if (isRepeatable)
                {
                    WaitResetFrames = ResetActionFrameWaitCount;
                }
                
                // executedAction and ActionActive are set only after ExecuteAction returns.
                // executedAction then stops further waiting until a reset or deinitialize.
                ExecuteAction();

                executedAction = true;
                ActionActive = true;
            }
        }
    }

    private void StopWaitingForConditions()
    {
        // Stop waiting for the conditions!
        if (conditionsInitialized)
        {
            conditionsInitialized = false;

            for (int i = 0; i < waitForConditions.Length; ++i)
            {
                waitForConditions[i].StopWaitingFor(this);
            }
        }
    }

    public void SetParentActionArea(StoryActionArea parent, int stageIndex, StoryGroupAction group)
    {
        // A second parent assignment logs a warning naming the two groups when only the group
        // differs within the same stage, and naming the two stages otherwise. The new values are
        // stored in both cases.
        if (parent != null && parentActionArea != null)
        {
            if (group != parentActionGroup && stageIndex == parentStageIndex)
            {
                string curGroup = (parentActionGroup != null) ? parentActionGroup.name : "<root>";
                string newGroup = (group != null) ? group.name : "<root>";

                Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Group: " + curGroup + " New Group: " + newGroup, this);
            }
            else
            {
                Debug.LogWarning("A story condition is referred multiple times in the story action area! Current Stage: " + parentStageIndex + " New Stage: " + stageIndex, this);
            }
        }

        parentActionArea = parent;
        parentStageIndex = stageIndex;
        parentActionGroup = group;
    }

    /// <summary>
    /// Subclasses clear their own state and then call this to reset the shared execution flags.
    /// </summary>
    public virtual void DeinitializeAction(bool reset = false)
    {
        delayTimer = 0f;
        ActionActive = false;
        executedAction = false;
        conditionsInitialized = false;
    }

    /// <summary>
    /// Returns true when any entry in either wait list is null.
    /// </summary>
    public virtual bool EvaluateErrors()
    {
        for (int i = 0; i < waitForConditions.Length; ++i)
        {
            if (waitForConditions[i] == null)
            {
                return true;
            }
        }
        for (int i = 0; i < waitForActions.Length; ++i)
        {
            if (waitForActions[i] == null)
            {
                return true;
            }
        }

        return false;
    }

    public override string ToString()
    {
        return string.Format("{0} - Status: {1}", name, (ActionActive) ? "Executing" : "Waiting");
    }
}
