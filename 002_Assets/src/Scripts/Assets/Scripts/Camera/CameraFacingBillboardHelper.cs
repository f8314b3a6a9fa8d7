/*
 * Passes its own render callback on to a linked billboard so that the billboard turns.
 */
using UnityEngine;

public class CameraFacingBillboardHelper : MonoBehaviour {
    void OnWillRenderObject()
    {
        if (cameraBillboard != null) {
            cameraBillboard.OnWillRenderObject();
        }
    }
    public CameraFacingBillboard cameraBillboard;
}
