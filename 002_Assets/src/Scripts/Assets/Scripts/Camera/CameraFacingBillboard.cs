/*
 * Rotates this object toward a camera each time it is about to render, using the farm camera when
 * none is assigned, optionally ignoring height and facing away.
 */
using UnityEngine;
public class CameraFacingBillboard : MonoBehaviour{
	public Camera cam;
	public bool reverseDirection;
	public bool ignoreYaxis = true;

	void Start(){
		if (cam == null)cam = GlobalFarmManagers.instance.farmCamera.camera;
	}

    public void OnWillRenderObject()
    {
	    Vector3 dir = cam.transform.position - transform.position;
	    if (ignoreYaxis)
	    {
		    dir.y = 0;
	    }

	    if (reverseDirection)
	    {
		    dir = -dir;
	    }
	    transform.rotation = Quaternion.LookRotation(dir);
    }
}
