/*
 * Contract for objects that take a named message with an untyped argument.
 */
using UnityEngine;

public interface IMessageReceiver
{
    void OnMessage(string messageName, object args);
}
