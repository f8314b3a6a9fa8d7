using UnityEngine;
using TipsEngine;
using SeldeNix;

public enum NemieState
{
    Flying, Dragged, Tossed, Walking, Climbing
};
