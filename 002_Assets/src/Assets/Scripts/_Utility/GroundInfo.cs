/*
 * Ground settings placed on a collider's object and read by GroundTracker when that collider is
 * hit.
 */
using UnityEngine;

public class GroundInfo : MonoBehaviour
{
    public bool isSlippery = false;
    public GroundTypes groundType = GroundTypes.Unknown;
    public float slipperyLimit = 0.97f;
}
