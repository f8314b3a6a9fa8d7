/*
 * Drifts the object around the position it had when enabled: a sine bob in height plus a
 * horizontal sway that slowly circles, with randomly nudged spin that is damped each frame.
 * OnEnable resets the origin and the time, so each re-enable starts from wherever the object is at
 * that moment.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour
{
    public float floatingSpeedHeight = 1;
    public float floatingSpeedSides = 0.2f;
    public float floatingLengthHeight = 1;
    public float floatingLengthSides = 1;
    public float floatingRotateSpeed = 0.1f;
    public Vector3 spinAxis = Vector3.zero;
    public bool ignoreXrotation = false;
    public bool ignoreYrotation = false;
    public bool ignoreZrotation = false;
    public float rotationResistance = 0.98f;

    float time;

    Vector3 spinVelocity = Vector3.zero;

    Vector3 originPosition = Vector3.zero;

    void OnEnable()
    {
        originPosition = transform.position;
        time = 0;
    }

    void Update()
    {
        // Despite its name, xDiff is the vertical offset.
        float xDiff = Mathf.Sin(time * floatingSpeedHeight) * floatingLengthHeight;
        float zDiff = Mathf.Sin(time * floatingSpeedSides) * floatingLengthSides;
        // The angle wraps at 2π, and zDiff acts as the radius of the circling sideways offset.
        float a = Mathf.Repeat(time * floatingRotateSpeed, 2 * Mathf.PI);
        transform.position = originPosition + new Vector3(Mathf.Cos(a)*zDiff, xDiff, Mathf.Sin(a)*zDiff);
        time += Time.deltaTime;

        // The spin loses 2% of its speed each frame with the default resistance, so the damping
        // depends on frame rate.
        spinVelocity *= rotationResistance;
        Vector3 extraSpin = Random.rotationUniform * spinAxis * Time.deltaTime;

        if (ignoreXrotation)
        {
            extraSpin.x = 0;
        }

        if (ignoreYrotation)
        {
            extraSpin.y = 0;
        }

        if (ignoreZrotation)
        {
            extraSpin.z = 0;
        }

        spinVelocity += extraSpin;
        transform.Rotate(spinVelocity * Time.deltaTime);
    }
}
