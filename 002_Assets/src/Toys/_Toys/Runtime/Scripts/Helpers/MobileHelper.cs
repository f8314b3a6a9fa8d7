/*
 * Classifies the device using Unity's reported device type and the screen width in inches, with
 * 4.85 inches as the cut-off between phone and tablet.
 */
using UnityEngine;

public static class MobileHelper {

    public static bool IsHandheld {
        get {
            return SystemInfo.deviceType == DeviceType.Handheld;
        }
    }

    public static bool IsMobilePhone {
        get
        {
            return (IsHandheld && XInches <= 4.85f);
        }
    }

    public static bool IsTablet
    {
        get
        {
            return IsHandheld && (XInches > 4.85f);
        }
    }

    public static float XInches {
        get {
            // Pixels divided by dots per inch: 1080 px at 400 dpi gives 2.7 inches, which counts
            // as a phone.
            return Screen.currentResolution.width / Screen.dpi;
        }
    }

    public static float YInches {
        get {
            return Screen.currentResolution.height / Screen.dpi;
        }
    }
}
