using UnityEngine;

/// <summary>
/// Full-screen fade to black and back, advanced each frame by a hidden object.
/// </summary>
public static class ScreenFade
{
    private const float DefaultFadeTime = 1f;

    private static Fader fader = null;

    private static float alpha = 0f;
    private static float targetAlpha = 0f;
    private static float fadeSpeed = 0f;
    private static float fadedTimer = 0f;
    private static float nextFadeInTime = -1f;
    private static bool isBusy = false;

    /// <summary>
    /// True while the screen is fully faded out.
    /// </summary>
    public static bool IsFaded
    {
        get { return alpha >= 1f; }
    }

    /// <summary>
    /// True while a fade is in progress; no other fade can start then.
    /// </summary>
    public static bool IsBusy
    {
        get
        {
            if (isBusy)
            {
                CreateFader();
            }
            return isBusy;
        }
    }

    public static bool FadeIn()
    {
        return FadeIn(DefaultFadeTime);
    }

    /// <summary>
    /// Fades the screen in over the given time. Returns false if another fade is in progress.
    /// </summary>
    public static bool FadeIn(float time)
    {
        return StartFade(0f, time, 0f, -1f);
    }

    public static bool FadeOut()
    {
        return FadeOut(DefaultFadeTime);
    }

    /// <summary>
    /// Fades the screen out over the given time. Returns false if another fade is in progress.
    /// </summary>
    public static bool FadeOut(float time)
    {
        return StartFade(1f, time, 0f, -1f);
    }

    /// <summary>
    /// Fades the screen out over fadeOutTime, keeps it faded for fadedTime, then fades it in over fadeInTime.
    /// Returns false if another fade is in progress.
    /// </summary>
    public static bool Fade(float fadeInTime, float fadedTime, float fadeOutTime)
    {
        return StartFade(1f, fadeOutTime, fadedTime, Mathf.Max(fadeInTime, 0f));
    }

    private static bool StartFade(float target, float time, float fadedTime, float fadeInTime)
    {
        CreateFader();

        if (isBusy)
        {
            return false;
        }

        isBusy = true;
        SetTarget(target, time);
        fadedTimer = fadedTime;
        nextFadeInTime = fadeInTime;
        return true;
    }

    private static void SetTarget(float target, float time)
    {
        targetAlpha = target;
        if (time > 0f)
        {
            fadeSpeed = 1f / time;
        }
        else
        {
            fadeSpeed = 0f;
            alpha = target;
        }
    }

    private static void UpdateFade(float deltaTime)
    {
        if (!isBusy)
        {
            return;
        }

        alpha = Mathf.MoveTowards(alpha, targetAlpha, fadeSpeed * deltaTime);
        if (alpha != targetAlpha)
        {
            return;
        }

        if (fadedTimer > 0f)
        {
            fadedTimer -= deltaTime;
            return;
        }

        if (nextFadeInTime >= 0f)
        {
            SetTarget(0f, nextFadeInTime);
            nextFadeInTime = -1f;
            return;
        }

        isBusy = false;
    }

    private static void CreateFader()
    {
        if (fader == null)
        {
            GameObject gameObject = new GameObject("__SCREENFADE", typeof(Fader));
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(gameObject);
            fader = gameObject.GetComponent<Fader>();
        }
    }

    private class Fader : MonoBehaviour
    {
        void Update()
        {
            UpdateFade(Time.deltaTime);
        }
    }
}
