/*
 * On the first frame of a press, this handler raycasts from the farm camera through the mouse, up
 * to 100 units on layerMask. On a hit it sends OnGUIHit with the hit object to receiver, or to its
 * own object when none is set, then claims the press until release unless paused. Its default
 * priority is low, so it is tried late.
 */
using UnityEngine;

public class GUITapLayer : TapHandler
{
    public GameObject receiver;
    private bool touchDown;
    public float configuredTapPriority = -1000f;
    /// <summary>
    /// Left at 0, no layer matches and the raycast never hits.
    /// </summary>
    public LayerMask layerMask = 0;

    public override float tapPriority
    {
        get { return configuredTapPriority; }
    }

    public override bool CheckTaps(ref Collider focusedCollider)
    {
        if (touch.down)
        {
            if (touch.first)
            {
                FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
                Ray ray = farmCamera.camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100f, layerMask))
                {
                    if (receiver == null)
                        receiver = gameObject;

                    receiver.SendMessage("OnGUIHit", hit.transform.gameObject);
                    touchDown = true;
                }
            }
        }
        else if (touchDown)
        {
            touchDown = false;
        }

        return !paused && touchDown;
    }
}
