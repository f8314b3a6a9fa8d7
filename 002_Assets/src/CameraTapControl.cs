/*
 * Turns mouse presses seen through the attached camera into OnTouch messages on colliders. A press
 * hit-tests the scene, nearest hit first, and can skip transparent texture pixels; the hit
 * collider becomes the focus, which the caller holds through the ref parameter. While the press is
 * held, a draggable target gets BeginDrag and then Drag once the pointer leaves its tap radius. On
 * release it gets EndDrag, or a tap or cancel event from a second hit test. The hit point and hit
 * distance that HitTest saves feed every later event of the same press, so HitTest must run on the
 * press before the drag or release branches use them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraTapControl : TapHandler
{
    public bool allowPixelPerfect;
    public bool overridePriority;
    public int newPriority;
    public bool debug;
    private Camera camera;
    private Vector3 lastMousePosition;
    private Vector3 lastHitPosition;
    /// <summary>
    /// Distance along the camera ray to the press hit; drag points are placed this far along each
    /// new ray, so the dragged point keeps its distance from the camera.
    /// </summary>
    private float lastHitDepth;
    private bool dragStarted;
    private int layerMask;
    private bool active;
    public string raycastLayerName = "Default";

    private void Start()
    {
        camera = GetComponent<Camera>();
        // The layer index becomes a single-bit mask, so only colliders on this one layer are found
        // by the unfocused raycast.
        layerMask = 1 << LayerMask.NameToLayer(raycastLayerName);
    }

    public void SwitchCurrentHitObject(GameObject go)
    {
    }

    public bool isActive
    {
        get { return active; }
    }

    public bool isDragging
    {
        get { return active && dragStarted; }
    }

    public override float tapPriority
    {
        get
        {
            if (overridePriority)
                return newPriority;
            // Camera depth is the priority, so the sequencer asks cameras with greater depth
            // first; it is 0 before Start has cached the camera.
            return camera == null ? 0f : camera.depth;
        }
    }

    public void BeginTouch(Collider focusedCollider)
    {
        TouchEvent touchEvent = new TouchEvent(TouchFlag.BeginTouch, lastHitPosition);
        focusedCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
    }

    public void EndTouch(Collider focusedCollider)
    {
    }

    public override bool CheckTaps(ref Collider focusedCollider)
    {
        bool handled = false;

        if (touch.down)
        {
            if (focusedCollider == null)
            {
                // Only the first frame of a press hit-tests, so a press that starts on empty space
                // and slides onto an object does not pick it up.
                if (touch.first)
                {
                    dragStarted = false;
                    // Screen position of the press, the origin of the drag threshold below.
                    lastMousePosition = touch.position;
                    if (HitTest(ref focusedCollider))
                    {
                        BeginTouch(focusedCollider);
                        handled = true;
                    }
                }
            }
            else
            {
                TouchBehaviour behaviour = TouchBehaviour.Get(focusedCollider);
                // Objects without their own TouchBehaviour get the shared default, which is not
                // draggable, so holding them does nothing until release.
                if (behaviour.draggable)
                {
                    // Pixel distance from the press point. With the default limit 10, a press at
                    // (100,100) moved to (106,108) is exactly 10 and stays a tap, while (107,108)
                    // is about 10.6 and starts the drag.
                    bool movedFarEnough = (lastMousePosition - touch.position).magnitude > behaviour.tapDistanceLimit;
                    if (dragStarted || movedFarEnough)
                    {
                        Ray ray = camera.ScreenPointToRay(touch.position);
                        TouchFlag flag = dragStarted ? TouchFlag.Drag : TouchFlag.BeginDrag;
                        // The position is the point at the saved hit depth along the current ray;
                        // the previous position stays the original hit point for the whole drag,
                        // not the last frame's point.
                        TouchEvent touchEvent = new TouchEvent(flag, ray.GetPoint(lastHitDepth), lastHitPosition);
                        focusedCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
                        dragStarted = true;
                        handled = true;
                    }
                }
            }
        }
        else if (focusedCollider != null)
        {
            TouchBehaviour.Get(focusedCollider);
            if (dragStarted)
            {
                Ray ray = camera.ScreenPointToRay(touch.position);
                TouchEvent touchEvent = new TouchEvent(TouchFlag.EndDrag, ray.GetPoint(lastHitDepth), lastHitPosition);
                focusedCollider.SendMessage("OnTouch", touchEvent, SendMessageOptions.DontRequireReceiver);
                dragStarted = false;
            }
            else
            {
                Collider previousCollider = focusedCollider;
                // With a focus set, HitTest raycasts only that collider, so a release still over
                // it gives Tap and one that misses gives Cancel.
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
            }
            // Focus is dropped after every release, so the next press starts from a fresh hit
            // test.
            focusedCollider = null;
            handled = true;
        }

        // isActive and isDragging read this, so they reflect the state after the latest CheckTaps
        // call.
        active = focusedCollider != null;
        return handled;
    }

    private bool HitTest(ref Collider focusedCollider)
    {
        bool found = false;
        Camera cam = GetComponent<Camera>();
        Ray ray = cam.ScreenPointToRay(touch.position);
        List<RaycastHit> hits = new List<RaycastHit>();

        // With a focus, only that collider is tested and the layer mask is ignored; without one,
        // every collider on the layer within 1000 units is collected.
        if (focusedCollider != null)
        {
            RaycastHit hit;
            if (focusedCollider.Raycast(ray, out hit, 1000f))
                hits.Add(hit);
        }
        else
        {
            hits = new List<RaycastHit>(Physics.RaycastAll(ray, 1000f, layerMask));
        }

        // Nearest first, so the first hit that passes the checks below wins and farther objects
        // are ignored.
        hits.Sort((a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit hit in hits)
        {
            TouchBehaviour behaviour = TouchBehaviour.Get(hit.collider);
            MeshRenderer meshRenderer = hit.collider.gameObject.GetComponent<MeshRenderer>();
            // The pixel test applies only when the MeshRenderer's main texture is exactly a
            // Texture2D; any other hit is accepted at once.
            if (allowPixelPerfect && meshRenderer != null && meshRenderer.material != null
                && meshRenderer.material.mainTexture != null
                && meshRenderer.material.mainTexture.GetType() == typeof(Texture2D))
            {
                try
                {
                    Texture2D texture = meshRenderer.material.mainTexture as Texture2D;
                    Vector2 uv = hit.textureCoord;
                    // Bilinear sample at the hit UV. Alpha must exceed the target's alphaLimit
                    // (default 0.9): alpha 0.95 accepts the hit, and 0.5 moves on to the next
                    // farther hit.
                    if (texture.GetPixelBilinear(uv.x, uv.y).a > behaviour.alphaLimit)
                    {
                        found = true;
                        focusedCollider = hit.collider;
                        lastHitPosition = hit.point;
                        lastHitDepth = hit.distance;
                        break;
                    }
                }
                catch (Exception)
                {
                    // If sampling throws, the hit is accepted as if it were opaque.
                    found = true;
                    focusedCollider = hit.collider;
                    lastHitPosition = hit.point;
                    lastHitDepth = hit.distance;
                    break;
                }
            }
            else
            {
                found = true;
                focusedCollider = hit.collider;
                lastHitPosition = hit.point;
                lastHitDepth = hit.distance;
                break;
            }
        }

        return found;
    }
}
