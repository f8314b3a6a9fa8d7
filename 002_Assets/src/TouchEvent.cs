/*
 * Immutable record of one touch event: its flag, the current world position and a previous
 * position, with tests for each flag. The two-argument constructor uses the same point for both
 * positions.
 */
using UnityEngine;

public class TouchEvent
{
    public TouchEvent(TouchFlag flag, Vector3 pos, Vector3 prevPos)
    {
        this.flag = flag;
        position = pos;
        previousPosition = prevPos;
    }

    public TouchEvent(TouchFlag phase, Vector3 pos) : this(phase, pos, pos)
    {
    }

    public TouchFlag flag { get; private set; }

    public Vector3 position { get; private set; }

    public Vector3 previousPosition { get; private set; }

    public bool beginTouch
    {
        get { return flag == TouchFlag.BeginTouch; }
    }

    public bool beginDrag
    {
        get { return flag == TouchFlag.BeginDrag; }
    }

    public bool endDrag
    {
        get { return flag == TouchFlag.EndDrag; }
    }

    public bool drag
    {
        get { return flag == TouchFlag.Drag; }
    }

    public bool tap
    {
        get { return flag == TouchFlag.Tap; }
    }

    public bool cancel
    {
        get { return flag == TouchFlag.Cancel; }
    }

    public bool endTouch
    {
        // TapOutside is not counted as an end here. Every test uses equality, so a combined flag
        // value tests false in all of them.
        get { return flag == TouchFlag.Tap || flag == TouchFlag.EndDrag || flag == TouchFlag.Cancel; }
    }
}
