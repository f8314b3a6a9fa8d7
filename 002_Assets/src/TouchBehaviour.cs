/*
 * Per-object touch settings plus a relay: tap controls send it OnTouch, and it forwards events
 * whose flag is in receiveFlags to every receiver as a named message. Get returns the object's own
 * component or one shared default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchBehaviour : MonoBehaviour
{
    public bool draggable;
    public List<GameObject> receivers;
    private static TouchBehaviour defaultTouchBehaviour;
    public float alphaLimit = 0.9f;
    public float tapDistanceLimit = 10f;
    public string receiveMessage = string.Empty;
    public TouchFlag receiveFlags = TouchFlag.Tap;

    private void OnTouch(TouchEvent ev)
    {
        // receiveFlags is a bit mask, Tap only by default. The message name is receiveMessage, or
        // "On" plus the flag name, so Tap gives "OnTap".
        if (receivers.Count > 0 && (ev.flag & receiveFlags) != 0)
        {
            string message = receiveMessage;
            if (string.IsNullOrEmpty(message))
                message = "On" + Enum.GetName(typeof(TouchFlag), ev.flag);

            foreach (GameObject receiver in receivers)
                receiver.SendMessage(message, SendMessageOptions.RequireReceiver);
        }
    }

    public static TouchBehaviour Get(Component c)
    {
        return Get(c.gameObject);
    }

    public static TouchBehaviour Get(GameObject o)
    {
        TouchBehaviour behaviour = o.GetComponent<TouchBehaviour>();
        if (behaviour == null)
        {
            if (defaultTouchBehaviour == null)
            {
                GameObject go = new GameObject("Default TouchBehaviour", typeof(TouchBehaviour));
                defaultTouchBehaviour = go.GetComponent<TouchBehaviour>();
            }
            // The default is shared by every object without its own component, so changing its
            // fields changes them for all of those objects.
            return defaultTouchBehaviour;
        }
        return behaviour;
    }
}
