/*
 * Lists screen aspect ratios, split into a normal group and a wide group.
 */
using UnityEngine;

public enum ScreenRatios
{
    Normal3x2,
    Normal4x3,
    Normal5x4,

    Wide16x9,
    Wide16x10,
    Wide15x10,
    Wide5x3
}
