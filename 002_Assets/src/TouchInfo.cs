/*
 * Mutable pointer state for one frame, shared through TapSequencer, plus the position and time
 * where the current press began.
 */
using UnityEngine;

public class TouchInfo
{
    public bool down;
    public bool first;
    public bool last;
    public Vector3 position;
    public Vector3 firstPosition;
    public float firstTime;

    public TouchInfo(bool down, bool first, bool last, Vector3 pos)
    {
        this.down = down;
        this.first = first;
        this.last = last;
        position = pos;
        firstPosition = pos;
        firstTime = Time.time;
    }

    /// <summary>
    /// Leaves every field false or zero.
    /// </summary>
    public TouchInfo()
    {
    }

    public void ResetTouch()
    {
        firstPosition = position;
        firstTime = Time.time;
    }
}
