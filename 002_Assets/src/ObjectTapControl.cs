/*
 * Turns mouse presses through the attached camera into OnTouch messages on colliders in
 * raycastLayerMask. While the button is down and nothing is focused, each frame hit-tests; a
 * qualifying hit becomes the focus and gets BeginTouch. The focus is then held, with CheckTaps
 * returning true, until release. At release a second hit test against that collider picks a tap or
 * a cancel event. Each hit's ObjectTouchBehaviour gives the distance range in which it may be
 * touched.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ObjectTapControl : TapHandler
{
    private Camera camera;
    private Vector3 lastHitPosition;
    /// <summary>
    /// Left at 0, no layer matches, so the unfocused raycast finds nothing until this is set.
    /// </summary>
    public LayerMask raycastLayerMask = 0;
    public float raycastDistance = 1000f;

    public override float tapPriority
    {
        get { return camera == null ? 0f : camera.depth; }
    }

    protected void Start()
    {
        camera = GetComponent<Camera>();
    }

    public override bool CheckTaps(ref Collider focusedCollider)
    {
        if (touch.down)
        {
            // Every frame of the press tests here, so a press that slides onto an object focuses
            // it.
            if (focusedCollider == null)
            {
                if (HitTest(ref focusedCollider))
                {
                    TouchEvent touchEvent = new TouchEvent(TouchFlag.BeginTouch, lastHitPosition);
                    focusedCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
                    return true;
                }
                return false;
            }
            // Keeps the press claimed while a focus exists.
            return true;
        }

        if (focusedCollider != null)
        {
            Collider previousCollider = focusedCollider;
            if (HitTest(ref focusedCollider))
            {
                TouchFlag flag = focusedCollider == previousCollider ? TouchFlag.Tap : TouchFlag.TapOutside;
                TouchEvent touchEvent = new TouchEvent(flag, lastHitPosition);
                previousCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                TouchEvent touchEvent = new TouchEvent(TouchFlag.Cancel, lastHitPosition);
                previousCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
            }
            // Focus is dropped after every release.
            focusedCollider = null;
            return true;
        }

        return false;
    }

    private bool HitTest(ref Collider focusedCollider)
    {
        bool found = false;
        Camera cam = GetComponent<Camera>();
        Ray ray = cam.ScreenPointToRay(touch.position);
        List<RaycastHit> hits = new List<RaycastHit>();

        if (focusedCollider != null)
        {
            RaycastHit hit;
            if (focusedCollider.Raycast(ray, out hit, raycastDistance))
                hits.Add(hit);
        }
        else
        {
            hits = new List<RaycastHit>(Physics.RaycastAll(ray, raycastDistance, raycastLayerMask));
        }

        hits.Sort((a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit hit in hits)
        {
            // Objects tagged PlayerSelf are never touchable.
            if (hit.collider.CompareTag("PlayerSelf"))
                continue;

            // Get adds an ObjectTouchBehaviour to any hit object lacking one, with range 0 to 1000
            // and exclusive on, so such objects qualify within that range.
            ObjectTouchBehaviour behaviour = ObjectTouchBehaviour.Get(hit.collider.gameObject);
            if (behaviour != null && hit.distance >= behaviour.minTouchDistance && hit.distance <= behaviour.maxTouchDistance)
            {
                focusedCollider = hit.collider;
                lastHitPosition = hit.point;
                found = true;
                // A non-exclusive hit does not stop the loop, so a farther qualifying hit replaces
                // it; an exclusive one ends the search. For example, hits at 5 (non-exclusive) and
                // 12 (exclusive) focus the one at 12.
                if (behaviour.touchExclusive)
                {
                    found = true;
                    break;
                }
            }
        }

        return found;
    }
}
