using System.Collections.Generic;

using UnityEngine;

using Toys;
/// <summary>
/// Watches for that NFC event when a User scans the Jump Button
/// </summary>
public class ActionButtonNFC : RalvonexNFC
{
    /// <summary>
    /// Standard listeners get basic action types and any type found in neither table. Extended
    /// listeners get both basic and extended types. A GameObject added once with each flag sits in
    /// both lists and gets basic actions twice.
    /// </summary>
    List<GameObject> listeners = new List<GameObject>();
    List<GameObject> extendedListeners = new List<GameObject>();
    /// <summary>
    /// Action buttons are types of toys that are only triggered if an extended button is not scanned
    /// </summary>
    ToyType[] actionButtonTypes = {
        ToyType.jump,
        ToyType.cast,
        ToyType.dance
    };

    /// <summary>
    /// Extended toys will trump the standard button toy type actions
    /// </summary>
    ToyType[] extendedButtonTypes = {
        ToyType.umbrella,
        ToyType.cannon,
        ToyType.hook,
        ToyType.glasses,
        ToyType.net,
        ToyType.bell,
        ToyType.controller,
        ToyType.detector,
        ToyType.glider,
        ToyType.kite,
        ToyType.lantern,
        ToyType.parasol,
        ToyType.phone,
        ToyType.radar,
        ToyType.radio,
        ToyType.sandwich,
        ToyType.trumpet,
        ToyType.wand,
        ToyType.whistle,
        ToyType.anchor,
        ToyType.balloon,
        ToyType.bomb,
        ToyType.diving,
        ToyType.hammer,
        ToyType.plunger,
        ToyType.crane,
        ToyType.kodu,
        ToyType.bee,
        ToyType.pup,
        ToyType.friend4,
        ToyType.friend5,
        ToyType.friend6
    };
    /// <summary>
    /// Subscribe to action events.
    /// </summary>
    /// <param name="listener"></param>
    public void AddListener(GameObject listener, bool extended=false)
    {
        // Duplicates are ignored within one list. The flag picks the list, so the same object can
        // still end up in both.
        if (!extended)
        {
            if (!listeners.Contains(listener))
                listeners.Add(listener);
        }
        else
        {
            if (!extendedListeners.Contains(listener))
                extendedListeners.Add(listener);
        }
    }
    /// <summary>
    /// Remove listener.
    /// </summary>
    /// <param name="listener"></param>
    public void RemoveListener(GameObject listener)
    {
        // Removes the object from both lists, whichever flag it was added with.
        if (listeners.Contains(listener))
            listeners.Remove(listener);

        if (extendedListeners.Contains(listener))
            extendedListeners.Remove(listener);
    }
    /// <summary>
    /// Handle the NFC input with the ActionButton RalvonexNFC object
    /// </summary>
    /// <param name="ev"></param>
    protected override void OnNFCInput(ScanEvent ev)
    {
        ToyType actionType = ev.toyType;
        // IsExtendedAction also returns true for basic types, so IsAction must be tested first for
        // basic types to reach standard listeners.
        if (IsAction(actionType))
        {
            SendActionEvent(actionType);
            SendExtendedActionEvent(actionType);
        }
        else if (IsExtendedAction(actionType))
        {
            SendExtendedActionEvent(actionType);
        }
        else
        {
            SendActionEvent(actionType);
        }
    }
    /// <summary>
    /// Send an action event
    /// </summary>
    /// <param name="actionType"></param>
    void SendActionEvent (ToyType actionType)
    {
        // SendMessage with default options logs an error if no component on the listener has an
        // NFCAction method. Listeners must be removed before their GameObject is destroyed.
        for (int i = 0; i < listeners.Count; i ++)
            listeners[i].SendMessage("NFCAction", actionType);
    }
    /// <summary>
    /// Send an extended action event
    /// </summary>
    /// <param name="actionType"></param>
    void SendExtendedActionEvent(ToyType actionType)
    {
        for (int i = 0; i < extendedListeners.Count; i ++)
            extendedListeners[i].SendMessage("NFCAction", actionType);
    }
    /// <summary>
    /// Determine of the type is a basic action
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    bool IsAction(ToyType type)
    {

        for (int i = 0; i < actionButtonTypes.Length; i ++)
        {
            if (actionButtonTypes[i].Equals(type))
                return true;
        }

        return false;
    }
    /// <summary>
    /// Determine of the type is an extended hardware action
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    bool IsExtendedAction(ToyType type)
    {
        if (IsAction(type))
            return true;

        for (int i = 0; i < extendedButtonTypes.Length; i++)
        {
            if (extendedButtonTypes[i].Equals(type))
                return true;
        }

        return false;
    }

}
