/*
 * Declares the five states a NemieState value can take, Flying through Climbing.
 */
using UnityEngine;
using SeldeNix;

public enum NemieState
{
    Flying, Dragged, Tossed, Walking, Climbing
};
