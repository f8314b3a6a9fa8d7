using System.Collections.Generic;

using UnityEngine;

using Toys;

/// <summary>
/// Base class that provides a nice and easy interface for receiving NFC inputs via the ToyType cataloging system
/// Inherits from Toys.IToyEventReceiver, a subclass that holds the Unity Message defintions. This can be used to
/// subscribe to NFC Toy Scans from multiple locations in the code
/// </summary>
public abstract class RalvonexNFC : MonoBehaviour, IToyEventReceiver
{
    /// <summary>
    /// The container for specific scan events. Right now its just Toy Type, but you never know when you'll need to 
    /// bump up the size of the packed container
    /// </summary>
    public class ScanEvent
    {
        public ToyType toyType;
    }
    /// <summary>
    /// Get if we've scanned a toy recently
    /// </summary>
    Queue<ScanEvent> scanEvents = new Queue<ScanEvent>();
    
    /// <summary>
    /// The name of the Toy Data Receiver, required by the IToyEventReceiver
    /// </summary>
    public string ReceiverName
    {
        get
        {
            // This is the GameObject's name.
            return name;
        }
    }
    /// <summary>
    /// MonoBehaviour OnEnable
    /// Subscribe this NFC receiver to the Toy manager (also uses the IToyEventReceiver defintions
    /// </summary>
    protected void OnEnable()
    {
        // Only enabled receivers get scans. Events queued before disabling stay queued and are
        // handled once the receiver is enabled again.
        ToyEventManager.SubscribeReadEvents(this);
    }
    /// <summary>
    /// Monobehaviour OnDisable
    /// Remove this NFC receiver from the ToyEventManager
    /// </summary>
    protected void OnDisable()
    {
        ToyEventManager.UnsubscribeReadEvents(this);
    }

    protected void Update()
    {
        // Count is read without the lock, so it is checked again inside, and a null result ends
        // the loop.
        while (scanEvents.Count > 0)
        {
            ScanEvent scanEvent = null;

            lock (scanEvents)
            {
                if (scanEvents.Count > 0)
                    scanEvent = scanEvents.Dequeue();
            }

            if (scanEvent == null)
                break;

            // Handlers run from Update on the main thread, not inside OnToyRead.
            OnNFCInput(scanEvent);
        }
    }

    /// <summary>
    /// Derived classes should implement this to doing interepretating of the NFCInput
    /// </summary>
    /// <param name="ev"></param>
    protected abstract void OnNFCInput(ScanEvent ev);
    /// <summary>
    /// The IToyEventReceiver Message
    /// </summary>
    /// <param name="toyData"></param>
    /// <param name="consumeEvent"></param>
    public void OnToyRead(ToyEventData toyData, out bool consumeEvent)
    {
        ToyType type = toyData.type;
        // Badamuna toys are mapped onto the basic dance, jump and cast actions before queueing.
        switch (type)
        {
            case ToyType.badamunaToy:
                type = ToyType.dance;
                break;
            case ToyType.badamunaController:
                type = ToyType.jump;
                break;
            case ToyType.badamunaMinigame:
                type = ToyType.cast;
                break;
        }

        ScanEvent ev = new ScanEvent();
        ev.toyType = type;

        // Locked because Update dequeues from the same queue.
        lock (scanEvents)
        {
            scanEvents.Enqueue(ev);
        }

        // Never consumes the event, so other subscribed receivers still get the scan.
        consumeEvent = false;
    }
}
