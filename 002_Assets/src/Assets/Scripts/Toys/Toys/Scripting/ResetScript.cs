/*
 * Contract for objects exposing a ResetScript method that callers can invoke.
 */
using UnityEngine;

public interface IResetable
{
    void ResetScript();
}
