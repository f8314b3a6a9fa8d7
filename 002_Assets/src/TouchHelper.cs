/// <summary>
/// Holds a static touch-allowed flag that is set to true on first use of the class; when
/// re-evaluation changes its value, the GUI controller's device input warning is told to update.
/// </summary>
public static class TouchHelper
{
    private static bool allowTouch;

    static TouchHelper()
    {
        ReEvaluateAllowTouch();
    }

    public static bool AllowTouch
    {
        get { return allowTouch; }
    }

    public static void ReEvaluateAllowTouch()
    {
        bool previous = allowTouch;
        allowTouch = true;
        if (previous != allowTouch)
        {
            DeviceInputWarning warning = StorytimeGUIController.instance.DeviceInputWarning;
            if (warning != null)
                warning.UpdateDeviceState();
        }
    }
}
