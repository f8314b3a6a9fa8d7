/*
 * Resets this object's local position, rotation and scale while its children keep their world
 * placement, then removes this component.
 */
using UnityEngine;
using System.Collections.Generic;
[ExecuteInEditMode]
public class ResetTransformZero : MonoBehaviour {

	// Use this for initialization
	void Start () {
        List<Transform> children = new List<Transform>();
        // Each pass detaches child 0, so the child count drops by one until none are left.
        while (transform.childCount > 0)
        {
            Transform t = transform.GetChild(0);
            children.Add(t);
            t.parent = transform.parent; 
        }
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;

        for (int i = 0; i < children.Count; i++)
        {
            children[i].parent = transform;
        }
        DestroyImmediate(this);
	}
	
}
