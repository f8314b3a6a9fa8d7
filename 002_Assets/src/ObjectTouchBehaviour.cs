/*
 * Per-object touch settings read by ObjectTapControl; Get returns the object's component, adding
 * one with default settings when it is missing.
 */
using UnityEngine;

public class ObjectTouchBehaviour : MonoBehaviour
{
    public float minTouchDistance;
    public float maxTouchDistance = 1000f;
    public bool touchExclusive = true;

    public static ObjectTouchBehaviour Get(GameObject go)
    {
        ObjectTouchBehaviour behaviour = go.GetComponent<ObjectTouchBehaviour>();
        if (behaviour != null)
            return behaviour;
        return go.AddComponent<ObjectTouchBehaviour>();
    }

    public static ObjectTouchBehaviour Get(MonoBehaviour go)
    {
        return Get(go.gameObject);
    }
}
