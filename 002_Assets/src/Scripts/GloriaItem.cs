using System;
using UnityEngine;

/// <summary>
/// Makes the object float around its parent. Sibling items share one orbit, spaced evenly.
/// </summary>
public class GloriaItem : MonoBehaviour
{
    private Vector3 offset = Vector3.zero;
    private Quaternion localRot = Quaternion.identity;

    private int gloriaIndex = 0;
    private int gloriaCount = 0;

    private bool initialized;

    private Vector3 currentPosition = Vector3.zero;
    private Vector3 velocity = Vector3.zero;
    private const float SmoothTime = 0.2f;
    private const float RotationSpeed = 100;
    private const float GloriaSpeed = 1f;
    private const float GloriaDistance = 0.21f;
    private const float GloriaFloatSpeed = 0.021f;
    private const float GloriaFloatHeight = 0.04f;

    private const float SnapDistance = 10f;

    private float scale = 1f;

    void Start() {
        // The starting local pose is kept as the offset from the parent.
        offset = transform.localPosition;
        localRot = transform.localRotation;
        currentPosition = transform.position;
        initialized = false;

        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        if (scene.name == "Globals" || scene.name == "ToySelection" || scene.name == "CustomizeTest") { // HACK, because we're scaling the parent in Globals, but not when spawning for the farm
            // Scale multiplies the orbit radius, the float height and the snap distance.
            scale = 12f;
        }
        else {
            scale = 1f;
        }
    }

    void UpdateGloriaIndex() {
        // The index is this item's position among the GloriaItems under the parent, and the count
        // is their total.
        var siblingGlorias = transform.parent.GetComponentsInChildren<GloriaItem>();
        gloriaCount = siblingGlorias.Length;
        gloriaIndex = 0;
        foreach (var item in siblingGlorias) {
            if (item == this) {
                break;
            }
            gloriaIndex++;
        }
    }

    void LateUpdate() {
        if (!initialized) {
            // Do it in LateUpdate because we remove glories from the overworld in a few frames
            // calling UpdateGloriaIndex before removing glories on the overworld would cause
            // the parented glories to use the wrong index and fly into each other.
            initialized = true;
            UpdateGloriaIndex();
        }

        float dt = Time.deltaTime;
        Vector3 randomOffset = Vector3.zero;

        float t = Time.time;
        if (gloriaCount > 1) {
            float angle = Mathf.Repeat(Time.time * GloriaSpeed, Mathf.PI * 2);
            // Two items sit π apart (opposite each other). Three sit 120° apart.
            float interval = Mathf.PI * 2 / gloriaCount;
            angle += interval * gloriaIndex;
            randomOffset = new Vector3(
                Mathf.Cos(angle) * GloriaDistance,
                0,
                Mathf.Sin(angle) * GloriaDistance
                ) * scale;
            // Shifting t by the angle keeps the siblings from bobbing in step.
            t += angle;
        }

        // Random floating while spinning around
        randomOffset.y += (Mathf.PingPong(t * GloriaFloatSpeed, GloriaFloatHeight*2)-GloriaFloatHeight) * scale;

        var target = transform.parent.position + transform.parent.rotation * offset;
        target += randomOffset;

        // Smooth follow
        if ((currentPosition - target).sqrMagnitude < SnapDistance*scale*(SnapDistance*scale)) {
            // Within follow distance, smooth damp to target
            currentPosition = Vector3.SmoothDamp(currentPosition, target, ref velocity, SmoothTime);
        }
        else {
            // Too far, just snap
            currentPosition = target;
        }

        // World position is set directly, so the item trails the parent instead of moving rigidly
        // with it.
        transform.position = currentPosition;
        // Rotation turns at most 100 degrees per second.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, (transform.parent.rotation * localRot), RotationSpeed * dt);
    }
}
