/*
 * Keeps two lists of listeners and forwards a named message with an optional value to each.
 * GameObjects receive it through Unity's SendMessage, and IMessageReceiver objects through
 * OnMessage. The + and - operators and Subscribe/Unsubscribe edit the same lists, and adding
 * ignores duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageBroadcast {

    /// <summary>
    /// A Component is stored as its GameObject, so two components on one object count as a single
    /// listener, and either of them can remove it.
    /// </summary>
    private List<GameObject> listeners = new List<GameObject>();
    private List<IMessageReceiver> listenersTwo = new List<IMessageReceiver>();

    public MessageBroadcast()
	{}

    public int ListenerCount {
        get {
            return listeners.Count + listenersTwo.Count;
        }
    }

    //Type specific
    public static MessageBroadcast operator +(MessageBroadcast left, GameObject right) {
        // The operators change left and hand back the same instance, so b += go alters b itself
        // and every other reference to that broadcaster.
        if (!left.listeners.Contains(right))
            left.listeners.Add(right);
        return left; //return MessageBroadcast
    }

    public static MessageBroadcast operator +(MessageBroadcast left, Component right) {
        if (!left.listeners.Contains(right.gameObject))
            left.listeners.Add(right.gameObject);
        return left;
    }

    public static MessageBroadcast operator +(MessageBroadcast left, IMessageReceiver right) {
        if (!left.listenersTwo.Contains(right))
            left.listenersTwo.Add(right);
        return left;
    }

    public static MessageBroadcast operator -(MessageBroadcast left, GameObject right) {
        left.listeners.Remove(right);
        return left;
    }

    public static MessageBroadcast operator -(MessageBroadcast left, Component right) {
        left.listeners.Remove(right.gameObject);
        return left;
    }

    public static MessageBroadcast operator -(MessageBroadcast left, IMessageReceiver right) {
        left.listenersTwo.Remove(right);
        return left;
    }

    public void Clean() {
        listeners.Clear();
        listenersTwo.Clear();
    }

    //Custom
    public void Subscribe(GameObject gameObj) {
        if (!listeners.Contains(gameObj))
            listeners.Add(gameObj);
    }

    public void Subscribe(Component component) {
        if (!listeners.Contains(component.gameObject))
            listeners.Add(component.gameObject);
    }

    public void Subscribe(IMessageReceiver receiver) {
        if (!listenersTwo.Contains(receiver))
            listenersTwo.Add(receiver);
    }

    public void Unsubscribe(GameObject gameObj) {
        listeners.Remove(gameObj);
    }

    public void Unsubscribe(Component component) {
        listeners.Remove(component.gameObject);
    }

    public void Unsubscribe(IMessageReceiver receiver) {
        listenersTwo.Remove(receiver);
    }

    //Framework
    public void SendMessage(string methodName) {
        // Defaults to RequireReceiver, so Unity reports an error for any GameObject without a
        // matching method.
        SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
    }

    public void SendMessage(string methodName, object val) {
        SendMessage(methodName, val, SendMessageOptions.RequireReceiver);
    }

    public void SendMessage(string methodName, SendMessageOptions options) {
        SendMessage(methodName, null, options);
    }

    public void SendMessage(string methodName, object val, SendMessageOptions options) {
        //We should convert the list to an array first since calls to result in loops can remove/add subscribers
        GameObject[] itemsOne = listeners.ToArray();
        foreach(GameObject objItem in itemsOne) {
            // Unity's overloaded != skips destroyed objects; they stay in the list and are still
            // counted by ListenerCount until removed.
            if (objItem != null)
                objItem.SendMessage(methodName, val, options);
        }

        //We should convert the list to an array first since calls to result in loops can remove/add subscribers
        IMessageReceiver[] itemsTwo = listenersTwo.ToArray();
        // GameObject listeners are always messaged before interface listeners.
        foreach (IMessageReceiver objItem in itemsTwo) {
            if (objItem != null)
                objItem.OnMessage(methodName, val);
        }
    }
}
