using UnityEngine;

/// <summary>
/// A Track with per-path movement options and a list of timed events. GetPathOffset measures how
/// far the control transforms lie from the smoothed spline at a path parameter.
/// </summary>
public class NemiePath : Track {

    public enum EventTypes { 
        SetSpeed, 
        ResetSpeed,
        Wait,
        RESERVED,
        SetDefaultSpeed,
        SetSpeedMod,
        RotateZ,
        SetZRotation
    }

    [System.Serializable]
    public class Event {

        public NemiePath.EventTypes eventType;

        public float eventTime;

        public float eventValue;

        public int eventInt;
    }

    public float startAfterTime = 0f;

    public bool moveOnGround = false;

    public bool moveClimbing = false;

    public float climbAngle;

    public bool resetSpeedAtEnd = true;

    public bool useCustomRaycastDist = false;

    public float customRaycastDist = 20f;

    public Event[] events = null;

    /// <summary>
    /// Example: s 2.25 gives segment points 2 and 3 with weight 0.25. Both the spline and the
    /// transforms are interpolated at that point, and their difference is returned.
    /// </summary>
    public Vector3 GetPathOffset(float s) {
        s = WrapS(s);
        int num = Mathf.FloorToInt(s);
        int num2 = num + 1;
        // On a loopable path the upper index wraps, so the last point blends into the first.
        // Otherwise both indices are clamped to the ends.
        if (loopable) {
            num %= path.Length;
            num2 %= path.Length;
        } else {
            if (num < 0) {
                num = 0;
            } else if (num >= path.Length) {
                num = path.Length - 1;
            }
            if (num2 < 0) {
                num2 = 0;
            } else if (num2 >= path.Length) {
                num2 = path.Length - 1;
            }
        }
        float d = s - num;
        Vector3 a = Vector3.Lerp(spline.Path[num], spline.Path[num2], d);
        Vector3 b;
        // useLocals chooses local or world positions, which decides the space of the returned
        // offset.
        if (useLocals) {
            b = Vector3.Lerp(path[num].localPosition, path[num2].localPosition, d);
        } else {
            b = Vector3.Lerp(path[num].position, path[num2].position, d);
        }
        return b - a;
    }
}
