/*
 * Turns a matching action-button event, or a direct Trigger call, into a condition that reads as
 * met for a short while. NFCAction matches the incoming toy type against the target from
 * actionButtonIndexVar or, when that is null, actionButton. A match or Trigger raises the flag and
 * arms a frame countdown that Update runs down to clear it. InitializeCondition and
 * DeinitializeCondition add and remove this gameObject as a listener on the global action-button
 * source.
 */
using UnityEngine;
using Toys;

// A story condition that waits for one of the action buttons to be tapped.
// Useful for performing scripted sequences.
public class ActionButtonStoryCondition : StoryCondition
{
    public enum ActionButton
    {
        Blue = 2,
        Red = 1,
        Green = 0,
    }

    /// <summary>
    /// After a scan, IsConditionMet stays true for 10 Update calls, then drops back to false.
    /// </summary>
    private const int ScanResetFrameCount = 10;

    // If null, will use the action button enum below.
    public IntStoryVariable actionButtonIndexVar;
    public ActionButton actionButton = ActionButton.Blue;

    private bool hasScannedActionButton = false;
    private int resetInFrames;
    
    public override Color SchemeColor { get { return new Color(1f, 0.56f, 0.11f); } }
    
    public override void InitializeCondition()
    {
        hasScannedActionButton = false;
        GlobalFarmManagers.instance.actionButtonNFC.AddListener(gameObject);

        base.InitializeCondition();
    }
    
    public override bool IsConditionMet()
    {
        return hasScannedActionButton;
    }

    protected void Update()
    {
        // Handle resetting the flag.
        if (hasScannedActionButton && resetInFrames > 0)
        {
            resetInFrames--;
            if (resetInFrames <= 0)
            {
                resetInFrames = 0;
                hasScannedActionButton = false;
            }
        }
    }
    
    public override void DeinitializeCondition()
    {
        GlobalFarmManagers.instance.actionButtonNFC.RemoveListener(gameObject);
        hasScannedActionButton = false;

        base.DeinitializeCondition();
    }
    
    private void NFCAction(ToyType actionType)
    {
        ActionButton actionButtonIndex = actionButton;
        if (actionButtonIndexVar != null)
        {
            actionButtonIndex = (ActionButton) actionButtonIndexVar.value;
        }
        
        // Offsets the toy type's integer value by 27 to get a button index, so a value of 29 gives
        // 2, Blue.
        ActionButton buttonIndex = (ActionButton) ((int) actionType - 27);
        if (buttonIndex == actionButtonIndex)
        {
            hasScannedActionButton = true;
            resetInFrames = ScanResetFrameCount;
        }
    }
    
    public void Trigger()
    {
        hasScannedActionButton = true;
        resetInFrames = ScanResetFrameCount;
    }
}
