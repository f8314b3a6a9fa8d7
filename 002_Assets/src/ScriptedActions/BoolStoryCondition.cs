using UnityEngine;

// A story component that waits for a condition to become true or false. Is
// used to decouple parts of the scripted sequence.
public class BoolStoryCondition : StoryCondition
{
    private bool conditionIsMet = false;
    
    public override Color SchemeColor { get { return new Color(1f, 0.38f, 0.11f); } }
    
    public override void InitializeCondition()
    {
        conditionIsMet = false;
        
        base.InitializeCondition();
    }
    
    public override bool IsConditionMet()
    {
        return conditionIsMet;
    }
    
    public override void DeinitializeCondition()
    {
        conditionIsMet = false;
        
        base.DeinitializeCondition();
    }
    
    public override void ResetCondition()
    {
        conditionIsMet = false;
    }
    
    /// <summary>
    /// Without forcing, this only succeeds while the condition is active and something is waiting
    /// on it. The return value tells the caller whether the flag was set.
    /// </summary>
    public bool Activate(bool forced = false)
    {
        if (IsActive && (forced || WaitingForCount > 0))
        {
            conditionIsMet = true;
            return true;
        }

        return false;
    }
}
