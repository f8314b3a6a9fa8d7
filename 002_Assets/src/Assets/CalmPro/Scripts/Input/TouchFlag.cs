/// <summary>
/// Touch event kinds, one bit each, so they can be combined: Tap | Drag gives 9.
/// </summary>
[System.Flags]
public enum TouchFlag : int
{
    Tap = 1 << 0,
    BeginTouch = 1 << 1,
    BeginDrag = 1 << 2,
    Drag = 1 << 3,
    EndDrag = 1 << 4,
    Cancel = 1 << 5,
    TapOutside = 1 << 6
}
