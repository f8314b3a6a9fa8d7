using UnityEngine;

// A story condition that is met as long as none of a set of actions has
// completed. Can be used before a new set of actions are to be run.
public class BeforeActionsStoryCondition : StoryCondition
{
    public StoryAction[] actions;
    
    public override void InitializeCondition()
    {
        base.InitializeCondition();
        
        // Null entries only produce a warning here. IsConditionMet skips them and EvaluateErrors
        // reports them.
        for (int i = 0; i < actions.Length; i++)
        {
            if (actions[i] == null)
            {
                Debug.LogWarning("BeforeActionsStoryCondition has action at index " + i + " set to null!", this);
            }
        }
    }
    
    /// <summary>
    /// An empty array is always met. The result turns false as soon as any listed action is done.
    /// </summary>
    public override bool IsConditionMet()
    {
        for (int i = 0; i < actions.Length; i++)
        {
            if (actions[i] != null && actions[i].IsActionDone())
            {
                return false;
            }
        }
        
        return true;
    }

    public override bool EvaluateErrors()
    {
        for (int i = 0; i < actions.Length; i++)
        {
            if (actions[i] == null)
            {
                return true;
            }
        }

        return base.EvaluateErrors();
    }
}
