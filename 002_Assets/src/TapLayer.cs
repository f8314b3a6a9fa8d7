/*
 * Low-priority handler that claims any press while not paused, catching presses that
 * higher-priority handlers decline.
 */
using UnityEngine;

public class TapLayer : TapHandler
{
    public float configuredTapPriority = -1000f;

    public override float tapPriority
    {
        get { return configuredTapPriority; }
    }

    public override bool CheckTaps(ref Collider focusedCollider)
    {
        return !paused && touch.down;
    }
}
