/*
 * Fires every assigned BaseTrigger on interaction, but only when each non-null one reports it is
 * done, so one running trigger blocks the whole set. The base sound and material swap run either
 * way.
 */
using UnityEngine;

public class InteractableTrigger : InteractibleObject
{
    public bool collectTriggersInRuntime = false;
    public BaseTrigger[] triggers;

    int lastChildCount = -1;


    protected void Update()
    {
        base.Update();

        if (collectTriggersInRuntime)
        {
            // lastChildCount starts at -1, so the first Update always collects. After that the
            // array is rebuilt only when the child count changes, and the search includes this
            // object's own components.
            if (transform.childCount != lastChildCount)
            {
                lastChildCount = transform.childCount;
                triggers = GetComponentsInChildren<BaseTrigger>();
            }
        }
    }

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        bool triggerDone = true;

        // if we aren't Done triggering, don't trigger the actions!
        for (int i = 0; i < triggers.Length; i++)
        {
            if (triggers[i] != null && !triggers[i].IsTriggerDone())
            {
                triggerDone = false;
                break;
            }
        }

        // trigger all actions!
        if (triggerDone)
        {
            for (int i = 0; i < triggers.Length; i++)
            {
                if (triggers[i] != null)
                {
                    triggers[i].Trigger();
                }
            }
        }

        return base.OnPlayerInteraction(playerObject, interactPos);
    }
}
