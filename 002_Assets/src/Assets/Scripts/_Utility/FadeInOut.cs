/*
 * Drives a fade value from 0 (out) to 1 (in) over fadeTime seconds and passes it to subclasses
 * through OnFadeChanged. Start and finish hooks also play and stop optional particle systems.
 * FadeIn and FadeOut can reverse a fade midway, resuming from the current value instead of
 * restarting. With startFadedOut, the faded-out state is applied during Awake, before any fade is
 * requested.
 */
using UnityEngine;

public abstract class FadeInOut : MonoBehaviour
{
    public ParticleSystem fadeInParticles;
    public ParticleSystem fadeOutParticles;

    public bool startFadedOut = true;
    public float fadeTime = 1.5f;

    private bool fadingIn = false;
    private bool fadingOut = false;
    private float elapsedTime = 0.0f;

    /// <summary>
    /// Starts at 1, so without startFadedOut the object counts as faded in. The exact comparisons
    /// in IsFadedIn and IsFadedOut hold because Update clamps the value to exactly 0 or 1 at the
    /// ends.
    /// </summary>
    private float fadeT = 1.0f;
    public bool IsFadedIn { get { return fadeT == 1.0f; } }
    public bool IsFadedOut { get { return fadeT == 0.0f; } }

    public void FadeIn()
    {
        if(!fadingIn && fadeT < 1.0f)
        {
            fadingIn = true;
            fadingOut = false;
            // Elapsed time is set so the fade continues from the current value: fadeT 0.4 with
            // fadeTime 1.5 starts at 0.6 s, leaving 0.9 s.
            elapsedTime = fadeT * fadeTime;

            OnFadeInStarted();
        }
    }

    public void FadeOut()
    {
        if(!fadingOut && fadeT > 0.0f)
        {
            fadingOut = true;
            fadingIn = false;
            // The same resume rule in reverse: fadeT 0.4 with fadeTime 1.5 gives 0.9 s elapsed, so
            // the value continues down from 0.4.
            elapsedTime = (1.0f - fadeT) * fadeTime;

            OnFadeOutStarted();
        }
    }

    protected abstract void OnFadeChanged(float t);
    protected virtual void OnFadeInStarted()
    {
        if (fadeOutParticles != null && fadeOutParticles.isPlaying)
        {
            fadeOutParticles.Stop();
        }
        if (fadeInParticles != null && !fadeInParticles.isPlaying)
        {
            fadeInParticles.Play();
        }
    }
    protected virtual void OnFadeOutStarted()
    {
        if (fadeInParticles != null && fadeInParticles.isPlaying)
        {
            fadeInParticles.Stop();
        }
        if (fadeOutParticles != null && !fadeOutParticles.isPlaying)
        {
            fadeOutParticles.Play();
        }
    }
    protected virtual void OnFadeInFinished()
    {
        if(fadeInParticles != null)
        {
            // Only looping particle systems are stopped here; one-shot systems are left to finish.
            if (fadeInParticles.main.loop && fadeInParticles.isPlaying)
            {
                fadeInParticles.Stop();
            }
        }
    }
    protected virtual void OnFadeOutFinished()
    {
        if (fadeOutParticles != null)
        {
            if (fadeOutParticles.main.loop && fadeOutParticles.isPlaying)
            {
                fadeOutParticles.Stop();
            }
        }
    }

    protected void Awake()
    {
        if(startFadedOut)
        {
            // Runs the whole fade-out sequence at once, so subclasses apply their hidden state
            // before the first frame.
            OnFadeOutStarted();
            fadeT = 0.0f;
            OnFadeChanged(fadeT);
            OnFadeOutFinished();
        }
    }

    protected void Update()
    {
        float t = fadeT;
        if (fadingIn)
        {
            elapsedTime += Time.deltaTime;
            t = elapsedTime / fadeTime;

            if (t >= 1.0f)
            {
                fadingIn = false;
            }
            t = Mathf.Clamp01(t);
        }
        else if (fadingOut)
        {
            elapsedTime += Time.deltaTime;
            t = (1.0f - (elapsedTime / fadeTime));

            if (t <= 0.0f)
            {
                fadingOut = false;
            }
            t = Mathf.Clamp01(t);
        }

        // Hooks run only when the value changes, so an idle fader calls nothing. A finish hook
        // fires on the frame the value reaches an end.
        if (t != fadeT)
        {
            fadeT = t;
            OnFadeChanged(fadeT);

            if (IsFadedIn)
            {
                OnFadeInFinished();
            }
            else if (IsFadedOut)
            {
                OnFadeOutFinished();
            }
        }
    }
}
