/*
 * Places the object at a screen side or corner given by snapSide, inset by distanceX and
 * distanceY. This happens once in Awake and again whenever SnapToSide is called. The side's
 * position and offset direction come from GUIAnimation, and a GUIObject on the same object gets
 * the result as its rest position.
 */
using UnityEngine;

public class GUISnapSide : MonoBehaviour 
{
    public GUIAnimSide snapSide = GUIAnimSide.Center;
    public bool localPositions = false;
    public float distanceX = 0;
    public float distanceY = 0;
    /// <summary>
    /// When set, the vertical offset is written to z instead of y.
    /// </summary>
    public bool rotated = false;

    void Awake()
    {
        if (CameraRatioSelector.isMobile && snapSide != GUIAnimSide.Center)
        {
            // On mobile, every side except Center gets 10 extra units of inset on both axes.
            distanceX += 10;
            distanceY += 10;
        }

        SnapToSide();
    }

    public void SnapToSide()
    {
        Vector2 offsetUnit = GUIAnimation.GetSideOffset(snapSide);
        Vector2 snapPos = GUIAnimation.GetSidePosition(snapSide);
        Vector3 currentPos = localPositions ? transform.localPosition : transform.position;

        // Corners and Center set both axes, Top and Bottom only the vertical one, and Left and
        // Right only x. Example: snapPos.x 8, offsetUnit.x 1 and distanceX 2 give x = 8 − 1 × 2 =
        // 6.
        switch(snapSide)
        {
            case GUIAnimSide.TopLeft:
            case GUIAnimSide.TopRight:
            case GUIAnimSide.BottomLeft:
            case GUIAnimSide.BottomRight:
            case GUIAnimSide.Center:
                currentPos.x = snapPos.x - offsetUnit.x * distanceX;
                if(rotated)
                    currentPos.z = snapPos.y - offsetUnit.y * distanceY;
                else
                    currentPos.y = snapPos.y - offsetUnit.y * distanceY;
                break;
            case GUIAnimSide.Top:
            case GUIAnimSide.Bottom:
                if(rotated)
                    currentPos.z = snapPos.y - offsetUnit.y * distanceY;
                else
                    currentPos.y = snapPos.y - offsetUnit.y * distanceY;
                break;
            case GUIAnimSide.Left:
            case GUIAnimSide.Right:
                currentPos.x = snapPos.x - offsetUnit.x * distanceX;
                break;
            default:
                Debug.LogWarning("Invalid snapside: " + snapSide);
                return;
        }

        if (localPositions)
            transform.localPosition = currentPos;
        else
            transform.position = currentPos;

        // Updating awakePosition keeps a GUIObject's show and hide animations anchored at the
        // snapped spot; that setter also writes the transform once more.
        GUIObject guiObject = GetComponent<GUIObject>();
        if (guiObject != null)
            guiObject.awakePosition = transform.position;
    }
}
