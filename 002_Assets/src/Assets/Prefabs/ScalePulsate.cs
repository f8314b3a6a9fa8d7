/*
 * Pulses local scale between the scale captured in Awake and that scale times effectScale,
 * following a sine of time times scaleTime.
 */
using UnityEngine;

public class ScalePulsate : MonoBehaviour {

    private Vector3 awakeScale;

    public float effectScale = 1f;
    public float scaleTime = 1f;

    void Awake()
    {
        awakeScale = transform.localScale;
    }

    void FixedUpdate () 
    {
        transform.localScale = Vector3.Lerp(awakeScale, awakeScale * effectScale, Mathf.Sin(Time.time * scaleTime) * 0.5f + 0.5f);
    }
}
