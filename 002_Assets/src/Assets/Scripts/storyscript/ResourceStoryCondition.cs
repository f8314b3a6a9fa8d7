/*
 * Met when the named game resource's current amount is at least minResourceValue, which defaults
 * to 1.
 */
using UnityEngine;

public class ResourceStoryCondition : StoryCondition
{
    public string resourceName = string.Empty;

    public int minResourceValue = 1;

    public override bool IsConditionMet()
    {
        int resourceValue = GameResources.GetResource(this.resourceName);
        return resourceValue >= this.minResourceValue;
    }
}
