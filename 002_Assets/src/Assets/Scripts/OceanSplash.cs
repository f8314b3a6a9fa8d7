/*
 * Drives a splash effect on an ocean material. Splash sets a target radius and magnitude, and
 * Update packs the centre, current radius and magnitude into the _SplashParams shader vector.
 */
using UnityEngine;

public class OceanSplash : MonoBehaviour {

    public Renderer oceanRenderer;

    private Vector3 splashPosition = Vector3.zero;

    private float splashDistanceDst;

    private float splashMagnitude;

    private float splashDistance;

    public void Splash(Vector3 position, float size, float magnitude) {
        splashMagnitude = magnitude;
        splashDistanceDst = size;
        splashPosition = position;
    }

    private void Update() {
        SetProperties();
        if (splashDistanceDst > 0f) {
            // The target shrinks by 0.2 per second down to zero. Meanwhile the radius follows it
            // at 2 per second, so the splash grows toward its size and then fades back.
            splashDistanceDst -= 0.2f * Time.deltaTime;
            splashDistanceDst = Mathf.Clamp(splashDistanceDst, 0f, splashDistanceDst);
        }
        splashDistance = Mathf.MoveTowards(splashDistance, splashDistanceDst, Time.deltaTime * 2f);
    }

    private void SetProperties() {
        if (oceanRenderer != null) {
            // Only x and z of the centre are sent; height is dropped.
            Vector4 value = new Vector4(splashPosition.x, splashPosition.z, splashDistance, splashMagnitude);
            oceanRenderer.material.SetVector("_SplashParams", value);
        }
    }
}
