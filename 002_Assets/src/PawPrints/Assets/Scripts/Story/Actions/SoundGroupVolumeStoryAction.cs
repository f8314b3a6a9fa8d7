/*
 * Sets a named sound group's volume, either instantly or over interpolationTime. It can put the
 * previous volume back when the action is deinitialized.
 */
using UnityEngine;

public class SoundGroupVolumeStoryAction : SimpleStoryAction
{
    public string groupName = "globals";

    public float newVolume = 1f;

    public bool interpolateVolume = true;

    public float interpolationTime = 1f;

    public bool resetAtDeinitialize = true;

    private bool didExecute;
    private float resetVolume;

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        didExecute = false;
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        didExecute = true;

        if (resetAtDeinitialize)
        {
            // The volume is captured before the change so that DeinitializeAction can restore it.
            resetVolume = SoundGroup.GetGroupUnscaledVolume(groupName);
        }

        if (interpolateVolume)
        {
            SoundGroup.InterpolateSetGroupVolume(groupName, newVolume, interpolationTime);
        }
        else
        {
            SoundGroup.SetGroupVolume(groupName, newVolume);
        }
    }

    public override void DeinitializeAction(bool reset = false)
    {
        // didExecute stops a deinitialize that had no execute before it from writing a volume that
        // was never captured. The restore uses the same instant or interpolated mode as the
        // change.
        if (resetAtDeinitialize && didExecute)
        {
            if (interpolateVolume)
            {
                SoundGroup.InterpolateSetGroupVolume(groupName, resetVolume, interpolationTime);
            }
            else
            {
                SoundGroup.SetGroupVolume(groupName, resetVolume);
            }
        }

        base.DeinitializeAction(reset);
    }
}
