/*
 * Shows and hides a GUI object with configurable scale, translate, spin and alpha animations, and
 * forwards events to receiver objects by message. The rest position and scale are captured once,
 * from Awake, the first Show or Hide, or the awakePosition and awakeScale setters, and every
 * animation runs to or from them. Show and Hide start the ShowAnim and HideAnim coroutines and set
 * isShowing or isHiding. Calling the opposite method mid-animation stops the running coroutine and
 * continues from the current scale, position and alpha. When a coroutine ends it clears its flag
 * and calls OnShown or OnHidden, which subclasses override. The object is deactivated only at the
 * end of a hide.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for all GUI objects. Provides event sending and group to cull open GUIs
/// </summary>
abstract public class GUIObject : GUIBehaviour
{
    /// <summary>
    /// Message name that RaiseEvent sends to each receiver; if empty, it is set to "On" plus the
    /// concrete type name, as Reset does.
    /// </summary>
    public string eventMessage;
    public GameObject[] eventReceivers;

    public GUIAppearAnimation appearAnimation;
    public GUIAppearAnimation disappearAnimation;
    /// <summary>
    /// Chooses whether the rest position and all translations use local or world position.
    /// </summary>
    public bool localAnimations = false;

    public GUIAnimSide appearTranslateSide = GUIAnimSide.Center;
    public GUIAnimSide dissappearTranslateSide = GUIAnimSide.Center;
    /// <summary>
    /// Full duration in seconds of a show or hide; a reversed animation gets only the remaining
    /// share of it.
    /// </summary>
    public float animationTime = 0.4f;
    public int rotateSpinCount = 1;

    /// <returns>Whether this GUI is currently shown</returns>
    public bool isShown
    {
        get
        {
            // The this != null test uses Unity's overloaded equality, so a destroyed object
            // reports false instead of throwing. An object that is showing counts as shown, and
            // one that is hiding does not.
            return this != null && gameObject != null && gameObject.activeSelf && !isHiding;
        }
        set
        {
            // Compares with activeSelf rather than isShown, so setting true on an object that is
            // hiding but still active does nothing.
            if(value != gameObject.activeSelf)
            {
                if(value)
                {
                    Show(true);
                }
                else
                {
                    Hide(true);
                }
            }
        }
    }

    /// <returns>The position to animate from or to</returns>
    public Vector3 awakePosition
    {
        get
        {
            return defaultPosition;
        }
        set
        {
            // Marking the position as captured stops Awake, Show and Hide from replacing it with
            // the transform's current position.
            hasDefaultPosition = true;
            defaultPosition = value;

            if(localAnimations)
                transform.localPosition = defaultPosition;
            else
                transform.position = defaultPosition;
        }
    }

    /// <returns>The scale to animate from or to</returns>
    public Vector3 awakeScale
    {
        get
        {
            return defaultScale;
        }
        set
        {
            // Unlike awakePosition, this leaves the transform untouched; the new scale takes
            // effect at the next show.
            hasDefaultScale = true;
            defaultScale = value;
        }
    }

    private bool hasDefaultPosition = false;
    private Vector3 defaultPosition;
    private bool hasDefaultScale = false;
    private Vector3 defaultScale;

    protected bool isHiding = false;
    protected bool isShowing = false;

    /// <returns>Whether this GUI is currently hiding or showing</returns>
    public bool isTransitioning
    {
        get
        {
            return isHiding || isShowing;
        }
    }

    protected void Awake()
    {
        // Captures the rest state only if a setter has not already supplied it.
        if(!hasDefaultPosition)
        {
            hasDefaultPosition = true;
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }

        if(!hasDefaultScale)
        {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }
    }

    protected void Reset()
    {
        eventMessage = "On" + GetType().Name;
    }

    protected void OnEnable()
    {
        
    }

    /// <summary>
    /// Disabling mid-hide completes the hide by deactivating the object, and disabling mid-show
    /// snaps to the rest position and scale. Neither path calls OnHidden or OnShown.
    /// </summary>
    protected void OnDisable()
    {
        //Reset all the things when forcibly disabling the object
        if(isHiding)
        {
            gameObject.SetActive(false);
            isHiding = false;
        }
        if(isShowing)
        {
            if(localAnimations)
                transform.localPosition = defaultPosition;
            else
                transform.position = defaultPosition;
            transform.localScale = defaultScale;
            isShowing = false;
        }
    }

    /// <summary>Called when the GUI has finished its show animation</summary>
    protected virtual void OnShown()
    {

    }

    /// <summary>Called when the GUI has finished its hide animation</summary>
    protected virtual void OnHidden()
    {

    }

    /// <summary>
    /// Show the GUI element with animation
    /// </summary>
    /// <param name="showAnimations">Whether to show the animation</param>
    public void Show(bool showAnimations = true, bool forced = false)
    {
        if(!forced && isShown)
            return;

        // Activation comes first because the rest state is read from the transform and the
        // coroutine needs an active object.
        gameObject.SetActive(true);

        if (!hasDefaultPosition)
        {
            hasDefaultPosition = true;
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }

        if (!hasDefaultScale)
        {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }

        // Tells ShowAnim to start from the partly hidden transform instead of from scale zero at
        // the appear side.
        bool fromCurrentState = false;

        //Reverse the current animation if the GUI is currently in the process of being hidden
        if (isHiding)
        {
            // Stopping by name works because both coroutines are started with their string names.
            StopCoroutine("HideAnim");
            isHiding = false;
            fromCurrentState = true;
        }

        // Coroutines cannot be started while the object is inactive in the hierarchy, for example
        // under an inactive parent, so the show then happens instantly.
        if (showAnimations && !gameObject.activeInHierarchy)
            showAnimations = false;

        if (showAnimations)
        {
            isShowing = true;
            StartCoroutine("ShowAnim", fromCurrentState);
        }
        else
        {
            // Instant show: the object snaps to the rest state and reports it at once.
            if(localAnimations)
                transform.localPosition = defaultPosition;
            else
                transform.position = defaultPosition;
            transform.localScale = defaultScale;
            OnShown();
        }
    }

    /// <summary>
    /// Hide the GUI element with animation
    /// </summary>
    /// <param name="showAnimations">Whether to show an animation</param>
    public void Hide(bool showAnimations = true)
    {
        // Calling Hide on an object that is already hiding or inactive does nothing.
        if (!isShown)
            return;

        if (!hasDefaultPosition)
        {
            hasDefaultPosition = true;
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }

        if (!hasDefaultScale)
        {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }
        
        bool fromCurrentState = false;

        //Reverse the current animation if the GUI is still in the Show state
        if(isShowing)
        {
            StopCoroutine("ShowAnim");
            isShowing = false;
            fromCurrentState = true;
        }

        // Same fallback as in Show: under an inactive parent the object is deactivated at once and
        // OnHidden runs immediately.
        if (showAnimations && !gameObject.activeInHierarchy)
            showAnimations = false;

        if (showAnimations)
        {
            isHiding = true;
            StartCoroutine("HideAnim", fromCurrentState);
        }
        else
        {
            gameObject.SetActive(false);
            OnHidden();
        }
    }

    /// <summary>
    /// Force the GUI object to be shown and not shown in any transition, need to handle animations yourself
    /// Useful when you need to handle the animations yourself or with another object
    /// </summary>
    public void SetAsShown()
    {
        // Acts only while a show animation runs. It stops the coroutine and calls OnShown without
        // moving the transform to its rest state.
        if(isShowing)
        {
            isShowing = false;
            StopCoroutine("ShowAnim");
            OnShown();
        }
    }

    private IEnumerator ShowAnim(bool fromCurrentState)
    {
        // Starts from scale zero at the appear side's position with alpha 0, unless a hide is
        // being reversed.
        float duration = animationTime;

        Vector3 startScale = Vector3.zero;
        Vector3 startPos = GUIAnimation.GetSidePosition(appearTranslateSide);
        float startAlpha = 0;

        if (fromCurrentState)
        {
            startScale = transform.localScale;
            // Progress is read from the x scale alone. Example: animationTime 0.4 and a hide
            // stopped at half scale give progress 0.5, so the show lasts 0.2 s and starts at alpha
            // 0.5.
            float progress = Mathf.Clamp01(startScale.x / defaultScale.x);

            duration *= (1 - progress);

            startPos = localAnimations ? transform.localPosition : transform.position;

            startAlpha = progress;
        }

        guiAnimation.Finish(GUIAnimation.AnimationCategory.Rotation);

        GUIAnimation.BaseAnimation scaleAnim = null;
        GUIAnimation.BaseAnimation translateAnim = null;
        GUIAnimation.BaseAnimation rotateAnim = null;
        GUIAnimation.BaseAnimation animAnim = null;

        // Each block below starts one animation channel for the matching appearAnimation values,
        // and combined values start several channels with the same duration.
        if (appearAnimation == GUIAppearAnimation.Scale || appearAnimation == GUIAppearAnimation.ScaleAndTranslate || 
            appearAnimation == GUIAppearAnimation.ScaleAndRotate || appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate ||
            appearAnimation == GUIAppearAnimation.ScaleAlpha || appearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            scaleAnim = guiAnimation.PlayScale(startScale, defaultScale, duration, true);
        }

        if(appearAnimation == GUIAppearAnimation.Translate || appearAnimation == GUIAppearAnimation.ScaleAndTranslate ||
           appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate ||
           appearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            Vector3[] path = GUIAnimation.GetAnimPath(startPos, defaultPosition);
            translateAnim = guiAnimation.PlayTranslation(path, duration, localAnimations, true, null);
        }

        if (appearAnimation == GUIAppearAnimation.ScaleAndRotate || appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate)
        {
            rotateAnim = guiAnimation.PlaySpin(rotateSpinCount, duration, false, false);
        }

        if (appearAnimation == GUIAppearAnimation.Alpha ||
            appearAnimation == GUIAppearAnimation.ScaleAlpha ||
            appearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            animAnim = guiAnimation.PlayAlphaBlend(startAlpha, 1f, duration, true);
        }

        // Waits on each started channel in turn, so isShowing stays true and OnShown is delayed
        // until all of them are done.
        if(scaleAnim != null)
            yield return StartCoroutine(scaleAnim.WaitUntilFinished());
        if (translateAnim != null)
            yield return StartCoroutine(translateAnim.WaitUntilFinished());
        if (rotateAnim != null)
            yield return StartCoroutine(rotateAnim.WaitUntilFinished());
        if(animAnim != null)
            yield return StartCoroutine(animAnim.WaitUntilFinished());

        isShowing = false;
        OnShown();
    }

    private IEnumerator HideAnim(bool fromCurrentState)
    {
        float duration = animationTime;

        // Normally starts from the rest state with alpha 1 and ends at scale zero at the disappear
        // side.
        Vector3 startScale = defaultScale;
        Vector3 startPos = defaultPosition;
        float startAlpha = 1f;

        if (fromCurrentState)
        {
            startScale = transform.localScale;
            float progress = Mathf.Clamp01(startScale.x / defaultScale.x);

            // Here the remaining time scales with progress itself. A show stopped at 0.75 of the
            // rest scale hides in 0.75 × 0.4 = 0.3 s when animationTime is 0.4.
            duration *= (progress);

            startPos = localAnimations ? transform.localPosition : transform.position;

            startAlpha = progress;
        }

        guiAnimation.Finish(GUIAnimation.AnimationCategory.Rotation);

        GUIAnimation.BaseAnimation scaleAnim = null;
        GUIAnimation.BaseAnimation translateAnim = null;
        GUIAnimation.BaseAnimation rotateAnim = null;
        GUIAnimation.BaseAnimation animAnim = null;

        if (disappearAnimation == GUIAppearAnimation.Scale || disappearAnimation == GUIAppearAnimation.ScaleAndTranslate || 
            disappearAnimation == GUIAppearAnimation.ScaleAndRotate || disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate ||
            disappearAnimation == GUIAppearAnimation.ScaleAlpha || disappearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            scaleAnim = guiAnimation.PlayScale(startScale, Vector3.zero, duration, true);
        }

        if (disappearAnimation == GUIAppearAnimation.Translate || disappearAnimation == GUIAppearAnimation.ScaleAndTranslate ||
            disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate ||
            disappearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            // The path runs toward the disappear side, whereas ShowAnim's path ends at
            // defaultPosition.
            Vector3[] path = GUIAnimation.GetAnimPath(startPos, dissappearTranslateSide);
            translateAnim = guiAnimation.PlayTranslation(path, duration, localAnimations, true, null);
        }

        if (disappearAnimation == GUIAppearAnimation.ScaleAndRotate || disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate)
        {
            rotateAnim = guiAnimation.PlaySpin(rotateSpinCount, duration, true, true);
        }

        if (disappearAnimation == GUIAppearAnimation.Alpha ||
            disappearAnimation == GUIAppearAnimation.ScaleAlpha ||
            disappearAnimation == GUIAppearAnimation.ScaleAlphaAndTranslate)
        {
            animAnim = guiAnimation.PlayAlphaBlend(startAlpha, 0f, duration, true);
        }

        if (scaleAnim != null)
            yield return StartCoroutine(scaleAnim.WaitUntilFinished());
        if (translateAnim != null)
            yield return StartCoroutine(translateAnim.WaitUntilFinished());
        if (rotateAnim != null)
            yield return StartCoroutine(rotateAnim.WaitUntilFinished());
        if (animAnim != null)
            yield return StartCoroutine(animAnim.WaitUntilFinished());

        isHiding = false;
        // Deactivation waits until every channel has finished, so the object stays visible for the
        // whole hide.
        gameObject.SetActive(false);
        OnHidden();
    }

    protected void RaiseEvent(object arg)
    {
        RaiseEvent(arg, true);
    }

    protected void RaiseEvent(object arg, bool requireReceiver)
    {
        // Fills an empty message here so that objects added without Reset still send something.
        if (String.IsNullOrEmpty(eventMessage))
            eventMessage = "On" + GetType().Name;

        // RequireReceiver makes Unity log an error when a receiver has no matching method; the
        // window events pass false to avoid that.
        foreach (GameObject go in eventReceivers)
            go.SendMessage(eventMessage, arg, requireReceiver ? SendMessageOptions.RequireReceiver : SendMessageOptions.DontRequireReceiver);
    }
}
