/*
 * Provides a condition whose IsConditionMet always returns false, so it is never met.
 */
using UnityEngine;

public class TencentStoryCondition : StoryCondition
{
    public override bool IsConditionMet()
    {
        return false;
    }
}
