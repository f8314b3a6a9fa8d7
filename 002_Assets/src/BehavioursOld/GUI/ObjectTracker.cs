/*
 * Keeps a static registry from names to objects, which other code such as ObjectGUILocator reads
 * through Find. An enabled object claims its objectName if that name is free. If not, it waits in
 * a shared queue when allowQueue is set, or else it is refused with warnings. On disable, the
 * owner passes its name to the first queued object with the same objectName, or frees the name if
 * none is found.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectTracker : MonoBehaviour
{
    static Dictionary<string, ObjectTracker> trackers = new Dictionary<string, ObjectTracker>();
    static List<ObjectTracker> queuedTrackers = new List<ObjectTracker>();

    public string objectName;
    /// <summary>
    /// Name this object is registered under, or null while it is unregistered or queued. Removal
    /// uses this value, so a later change to objectName does not affect it.
    /// </summary>
    private string registerName;

    public bool allowQueue;

    private bool inQueue;

    public bool isVisible = true;

    void OnEnable()
    {
        Register();
    }
    void OnDisable()
    {
        if (inQueue)
        {
            inQueue = false;
            queuedTrackers.Remove(this);
        }
        if (registerName != null)
        {
            // Try find next usable object
            bool foundNext = false;
            for (int i=0; i<queuedTrackers.Count; i++)
            {
                if (queuedTrackers[i].objectName == registerName)
                {
                    Debug.Log("Found replacement [" + objectName + "] in the queue.", queuedTrackers[i]);
                    // The queued object takes over the name without calling TryRegister, so its
                    // registerName and queue flag are set here.
                    trackers[registerName] = queuedTrackers[i];
                    queuedTrackers[i].inQueue = false;
                    queuedTrackers[i].registerName = registerName;
                    queuedTrackers.RemoveAt(i);
                    foundNext = true;
                    break;
                }
            }
            if (!foundNext)
            {
                trackers.Remove(registerName);
            }
            registerName = null;
        }
    }

    public void Register()
    {
        TryRegister(true);
    }

    public bool TryRegister(bool printWarnings)
    {
        if (!string.IsNullOrEmpty(objectName) && registerName == null)
        {
            if (!trackers.ContainsKey(objectName))
            {
                registerName = objectName;
                trackers[registerName] = this;
                // Returns true when the object is registered or queued. It returns false for an
                // empty name, for an object that is already registered, or for a refused
                // duplicate.
                return true;
            }
            else if (allowQueue)
            {
                inQueue = true;
                queuedTrackers.Add(this);
                if (printWarnings)
                    Debug.Log("Object [" + objectName + "] has been placed in a queue.", this);
                return true;
            }
            else
            {
                registerName = null;
                if (printWarnings)
                {
                    Debug.LogWarning("An object is already registered with the same name: " + objectName, this);
                    Debug.Log("The other object (referred to message above). Click on me.", trackers[objectName]);
                }
                return false;
            }
        }
        return false;
    }

    public static ObjectTracker Find(string objectName)
    {
        ObjectTracker tracker;
        if (trackers.TryGetValue(objectName, out tracker))
        {
            return tracker;
        }
        return null;
    }
}
