/*
 * A player state that adds nothing to PlayerStateFree's inherited behaviour.
 */
using UnityEngine;
using RenvoVex;

public class FarmPlayerFree : PlayerStateFree
{
    public FarmPlayerFree()
    {

    }
}
