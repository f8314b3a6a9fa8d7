/*
 * Turns the fade value into a colour between start and end for every listed renderer. With
 * hideOnFadedOut, it switches the renderers off once fully faded out and back on when a fade in
 * starts.
 */
using UnityEngine;

public class ColorFadeInOut : FadeInOut
{
    public Renderer[] renderers;
    public Color start = Color.white;
    public Color end = Color.white;
    public bool hideOnFadedOut = true;

    protected override void OnFadeChanged(float t)
    {
        Color c = Color.Lerp(start, end, t);
        for (int i = 0; i < renderers.Length; i++)
        {
            // Renderer.material gives each renderer its own material instance, so the colour is
            // not written to the shared material.
            renderers[i].material.SetColor("_Color", c);
        }
    }

    protected override void OnFadeInStarted()
    {
        if (hideOnFadedOut)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = true;
            }
        }
        base.OnFadeInStarted();
    }

    protected override void OnFadeOutFinished()
    {
        if (hideOnFadedOut)
        {
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].enabled = false;
            }
        }
        base.OnFadeOutFinished();
    }
}
