using UnityEngine;

// Story action that expects a teleport object in the scene to move the
// player. Specify the area key!
public class TeleportStoryAction : StoryAction
{
    // The key of the area to teleport to.
    public string areaKey = "start";
    
    // Internal state for the action.
    private bool hasTeleported = false;

    //
    // Functions
    //

    public override void InitializeAction(bool repeated)
    {
        hasTeleported = false;
    }
    
    public override void ExecuteAction()
    {
        hasTeleported = false;
        
        Map map = GlobalFarmManagers.instance.map;
        if (map != null)
        {
            // Completion depends on the callback. If there is no map, the action never finishes.
            map.TeleportKey(areaKey, false, false, true, OnTeleportDone);
        }
    }

    private void OnTeleportDone(PlayerActionArea area)
    {
        hasTeleported = true;
    }

    public override bool IsActionDone()
    {
        // Both the callback and the executed flag are needed, so a callback alone does not finish
        // the action.
        return hasTeleported && ActionWasExecuted;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        hasTeleported = false;

        base.DeinitializeAction(reset);
    }
}
