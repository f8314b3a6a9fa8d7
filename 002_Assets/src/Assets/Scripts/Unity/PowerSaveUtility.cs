/*
 * Offers a static idle-timer reset whose try block sends any exception to Unity's exception log
 * instead of letting it reach the caller.
 */
using System;
using UnityEngine;

public static class PowerSaveUtility
{
    public static void ResetIdleTimer()
    {
        try
        {
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
