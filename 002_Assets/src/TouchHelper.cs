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
            DeviceInputWarning warning = StorytimeGUIController.instance != null ? StorytimeGUIController.instance.DeviceInputWarning : null;
            if (warning != null)
                warning.UpdateDeviceState();
        }
    }
}
