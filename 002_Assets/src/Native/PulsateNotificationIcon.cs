/*
 * Pulses an Image's alpha between minAlpha and maxAlpha every frame, keeping its RGB.
 */
using UnityEngine;
using UnityEngine.UI;

public class PulsateNotificationIcon : MonoBehaviour {
    [SerializeField]
    Image iconImage;
    [SerializeField]
    float minAlpha = 0.4f;
    [SerializeField]
    float maxAlpha = 0.7f;
    [SerializeField]
    float pulsateSpeed = 1.0f;

    // Update is called once per frame
    void Update()
    {
        // t swings from 1 to 0 and back; alpha starts at maxAlpha, and one cycle lasts
        // 2π/pulsateSpeed seconds.
        var t = 0.5f * (1f + Mathf.Cos(Time.time * pulsateSpeed));
        var a = Mathf.Lerp(minAlpha, maxAlpha, t);

        var c = iconImage.color;
        c.a = a;
        iconImage.color = c;
    }
}
