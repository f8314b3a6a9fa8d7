/*
 * Scales the object with the fade: each fade value t goes through scaleCurve and sets a scale
 * between zero and targetScale, so a linear curve at t 0.5 gives half of targetScale. With
 * disableOnFadedOut set, the object is deactivated at zero scale and reactivated when a fade-in
 * starts.
 */
using UnityEngine;

public class ScaleFadeInOut : FadeInOut
{
    public Vector3 targetScale = Vector3.one;

    public AnimationCurve scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public bool disableOnFadedOut = true;

    protected override void OnFadeChanged(float t)
    {
        float lerp = scaleCurve.Evaluate(t);
        transform.localScale = Vector3.Lerp(Vector3.zero, targetScale, lerp);
    }

    protected override void OnFadeInStarted()
    {
        if (disableOnFadedOut && !gameObject.activeSelf)
            gameObject.SetActive(true);

        base.OnFadeInStarted();
    }
    protected override void OnFadeOutFinished()
    {
        transform.localScale = Vector3.zero;
        if (disableOnFadedOut)
            gameObject.SetActive(false);

        base.OnFadeOutFinished();
    }
}
