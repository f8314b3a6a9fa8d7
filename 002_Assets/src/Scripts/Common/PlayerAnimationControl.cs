/*
 * Drives a character Animator from gameplay calls. Run, Walk, Idle, Sit, Slide and Fly set
 * animator bools and track the mode in private flags. Moving turns a measured speed into run or
 * walk with hysteresis and scales playback to that speed. Emotes are triggered by ID, and the
 * weight of animator layer 1 fades out during movement and back in when standing. Update blinks
 * the eyes by swapping one material slot. Idle adds Time.deltaTime on each call, so extra idle
 * animations are timed correctly only if it is called every frame while standing.
 */
using UnityEngine;
using System.Collections;

public class PlayerAnimationControl : MonoBehaviour
{
    const float IDLE_DELAY_ANIM = 10.0f;
    const float TIME_BETWEEN_IDLES = 5.0f;
    const float WEIGHT_LERP_TIME = 0.4f;

    const string IsMovingParam = "IsMoving";
    const string MovementParam = "Movement";
    const string Idle1Param = "IdleTrigger1";
    const string Idle2Param = "IdleTrigger2";
    const string OnBoardParam = "OnBoard";
    const string IsFlyingParam = "IsFlying";
    const string IsSittingParam = "IsSitting";
    const string IsSlidingParam = "IsSliding";
    const string EmoteParam = "EmoteTrigger";
    const string EmoteIDParam = "EmoteID";
    const string EmoteLoopParam = "EmoteLooping";

    static readonly int Idle2Hash = Animator.StringToHash("idle2");
    static readonly int Idle3Hash = Animator.StringToHash("idle3");

    /// <summary>
    /// Speeds are in the units of Moving's speed argument. Above 0.25 counts as moving. The run
    /// boundary is 1.8 ± 0.1, and a switch needs more than 0.1 s past it.
    /// </summary>
    const float RunningSpeedTreshold = 1.8f;
    const float SpeedReturnThreshold = 0.1f;
    const float KeepSpeedTime = 0.1f;
    const float MinMovementSpeed = 0.25f;

    public Animator animator;
    public bool useAdditionalIdles = false;

    public Renderer eyeRenderer;
    public int eyeMaterialIndex = 0;
    public Material closedEyesMaterial;
    /// <summary>
    /// Captured in Start from the eye slot so that blinking can put it back.
    /// </summary>
    private Material openedEyesMaterial;
    private float blinkTimer = 0.0f;
    private bool isBlinking = false;
    private bool eyesOpen = true;

    public bool blinkingEyes = true;
    public float blinkTime = 0.2f;
    public float timeBetweenBlinkMin = 1.0f;
    public float timeBetweenBlinkMax = 10.0f;

    private bool isRunning = false;
    private bool isWalking = false;
    private bool isSitting = false;
    private bool isSliding = false;
    private bool isSlidingSmoke = false;
    /// <summary>
    /// Counts up during idle calls; above IDLE_DELAY_ANIM a random extra idle is triggered.
    /// </summary>
    private float idleTimer = 0.0f;

    private bool moveIsRunning = false;
    private bool wasMoving = false;
    /// <summary>
    /// Time spent past the opposite threshold. Run and walk switch only once it exceeds
    /// KeepSpeedTime, and it decays back toward 0 when speed returns.
    /// </summary>
    private float keptRunTime;
    private float keptWalkTime;

    public float animBaseRunSpeed = 2.6f;
    public float animBaseWalkSpeed = 1.1f;
    private bool isEmotesEnabled = true;
    private float movementAnimSpeed = 1f;
    /// <summary>
    /// Applied to animator.speed only while running or walking; Idle, Sit and Fly reset the speed
    /// to 1, and Run and Walk reapply this value.
    /// </summary>
    public float animationScale 
    { 
        get { return movementAnimSpeed; }
        set
        {
            movementAnimSpeed = value;
            if (isRunning || isWalking)
                animator.speed = movementAnimSpeed;
        }
    }
    public bool sitting { get { return isSitting; } }
    public bool sliding { get { return isSliding; } internal set { isSliding = value; } }
    public bool running { get { return isRunning; } internal set { isRunning = value; } }
    /// <summary>
    /// Smoke is reported only while sliding, even if the smoke flag is still set.
    /// </summary>
    public bool slidingSmoke { get { return isSlidingSmoke && isSliding; } internal set { isSlidingSmoke = value; } }
    public bool isEyesOpen { get { return eyesOpen; } }

    void Reset()
    {
        animator = GetComponentInChildren<Animator>();
    }

    void Start()
    {
        Idle();
        if (eyeRenderer != null)
            openedEyesMaterial = eyeRenderer.sharedMaterials[eyeMaterialIndex];
        blinkTimer = Random.Range(timeBetweenBlinkMin, timeBetweenBlinkMax);
    }

    void Update()
    {
        // Blinks only while the eyes are open; CloseEyes halts the cycle until OpenEyes.
        if (blinkingEyes && eyesOpen)
        {
            blinkTimer -= Time.deltaTime;
            if (blinkTimer <= 0.0f)
            {
                // Alternates between two phases. Eyes stay open for a random interval (1 to 10 s
                // by default), close for blinkTime (0.2 s), then reopen with a fresh interval.
                if (isBlinking)
                {
                    isBlinking = false;
                    blinkTimer = Random.Range(timeBetweenBlinkMin, timeBetweenBlinkMax);
                    SetEyesOpenMaterial();
                }
                else
                {
                    isBlinking = true;
                    blinkTimer = blinkTime;
                    SetEyesClosedMaterial();
                }
            }
        }
    }

    public void Run()
    {
        if (animator != null)
        {
            if (isSitting)
            {
                isSitting = false;
                animator.SetBool(IsSittingParam, false);
            }

            // Repeated per-frame calls touch the animator only when the mode changes; Movement is
            // 1 for run and 0.1 for walk.
            if (!isRunning)
            {
                isRunning = true;
                isWalking = false;
                animator.SetBool(IsMovingParam, true);
                animator.SetFloat(MovementParam, 1f);
                animator.SetBool(IsSittingParam, false);
                animator.speed = movementAnimSpeed;
                DisableEmotes();
            }
        }
    }

    public void Walk()
    {
        if (animator != null)
        {
            if (isSitting)
            {
                isSitting = false;
                animator.SetBool(IsSittingParam, false);
            }

            if (!isWalking)
            {
                isWalking = true;
                isRunning = false;
                animator.SetBool(IsMovingParam, true);
                animator.SetFloat(MovementParam, 0.1f);
                animator.SetBool(IsSittingParam, false);
                animator.speed = movementAnimSpeed;
                DisableEmotes();
            }
        }
    }

    public void Moving(float speed, float dt)
    {
        if (animator != null)
        {
            if (speed > MinMovementSpeed)
            {
                if (!wasMoving)
                {
                    // At the start of movement the mode is taken straight from the speed, with no
                    // delay.
                    moveIsRunning = (speed >= RunningSpeedTreshold);
                }

                // Hysteresis: while walking, speed must reach 1.9 to count toward running, and
                // while running it must drop below 1.7 to count toward walking. Running at 1.75
                // stays running, and walking at 1.85 stays walking.
                var threshold = moveIsRunning ? RunningSpeedTreshold - SpeedReturnThreshold : RunningSpeedTreshold + SpeedReturnThreshold;
                if (speed >= threshold)
                {
                    if (!moveIsRunning)
                    {
                        // At 30 fps (dt about 0.033), four frames in a row at 1.9 or more push
                        // keptRunTime to about 0.133 s, past 0.1, and the mode flips to run.
                        keptRunTime += dt;
                        if (keptRunTime > KeepSpeedTime)
                        {
                            moveIsRunning = true;
                        }
                    }
                    else
                        keptRunTime = 0.0f;

                    keptWalkTime -= dt;
                    if (keptWalkTime < 0.0f)
                        keptWalkTime = 0.0f;
                }
                else
                {
                    if (moveIsRunning)
                    {
                        keptWalkTime += dt;
                        if (keptWalkTime > KeepSpeedTime)
                        {
                            moveIsRunning = false;
                        }
                    }
                    else
                        keptWalkTime = 0.0f;

                    keptRunTime -= dt;
                    if (keptRunTime < 0.0f)
                        keptRunTime = 0.0f;
                }

                if (moveIsRunning)
                    Run();
                else
                    Walk();

                UpdateAnimScaleBySpeed(speed);
            }
            else
            {
                keptRunTime = 0.0f;
                keptWalkTime = 0.0f;
                moveIsRunning = false;

                Idle();
            }
        }

        // This is set even after the idle branch, which overrides the reset done inside Idle. The
        // speed-based start choice above therefore applies only after Idle is called from outside;
        // otherwise a new movement starts as a walk.
        wasMoving = true;
    }

    public void UpdateAnimScaleBySpeed(float speed)
    {
        if (isRunning)
        {
            // Running at 3.9 gives 1.5, the upper clamp, and at 1.3 gives 0.5, which is raised to
            // 0.65. Walking is not clamped: 0.55 / 1.1 plays at 0.5.
            float scale = speed / animBaseRunSpeed;
            scale = Mathf.Clamp(scale, 0.65f, 1.5f);
            animationScale = scale;
        }
        else if (isWalking)
        {
            animationScale = speed / animBaseWalkSpeed;
        }
    }

    /// <summary>
    /// Sets the mode that the hysteresis in Moving continues from.
    /// </summary>
    public void SetMoveIsRunning(bool state)
    {
        moveIsRunning = state;
    }

    public void Idle()
    {
        wasMoving = false;
        if (animator != null)
        {
            if (isRunning || isWalking)
            {
                isRunning = false;
                isWalking = false;
                animator.SetBool(IsMovingParam, false);
                animator.speed = 1f;
            }

            if (isSitting)
            {
                isSitting = false;
                animator.SetBool(IsSittingParam, false);
            }

            // Standing clears sliding and brings the emote layer back in.
            StopSlide();
            EnableEmotes();

            if (useAdditionalIdles)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);
                var nextState = animator.GetNextAnimatorStateInfo(0);
                // While an extra idle is playing or is the next state, the timer pauses and no new
                // trigger fires.
                if (state.shortNameHash == Idle2Hash || state.shortNameHash == Idle3Hash
                    || nextState.shortNameHash == Idle2Hash || nextState.shortNameHash == Idle3Hash)
                    return;

                idleTimer += Time.deltaTime;
                if (idleTimer > IDLE_DELAY_ANIM)
                {
                    // Resetting to a value between -5 and 0 means the next extra idle waits 10 to
                    // 15 s of idle calls.
                    idleTimer = -Random.value * TIME_BETWEEN_IDLES;
                    // Range(0, 100) returns 0 to 99, so each of the two idle triggers has an even
                    // chance.
                    var x = Random.Range(0, 100);
                    if (x < 50)
                    {
                        animator.SetTrigger(Idle1Param);
                    }
                    else
                    {
                        animator.SetTrigger(Idle2Param);
                    }
                }
            }
        }
    }

    public void Sit()
    {
        if (animator != null)
        {
            isRunning = false;
            isWalking = false;
            isSitting = true;
            animator.SetBool(IsMovingParam, false);
            animator.SetBool(IsSittingParam, true);
            animator.speed = 1f;
        }
    }

    public void StopSitting()
    {
        if (animator != null)
        {
            isSitting = false;
            animator.SetBool(IsSittingParam, false);
        }
    }

    public void Slide(bool withSmoke = false)
    {
        if (!isSliding && animator != null)
        {
            animator.SetBool(IsSlidingParam, true);
            isSliding = true;
            isSlidingSmoke = withSmoke;
        }
    }

    public void StopSlide()
    {
        if (isSliding && animator != null)
        {
            animator.SetBool(IsSlidingParam, false);
            isSliding = false;
        }
    }

    public void Fly()
    {
        if (animator != null)
        {
            isRunning = false;
            isWalking = false;
            animator.SetBool(IsMovingParam, false);
            animator.SetBool(IsFlyingParam, true);
            animator.speed = 1f;
        }
    }

    public void StopFlying()
    {
        if (animator != null)
        {
            animator.SetBool(IsFlyingParam, false);
        }
    }

    public void EnableEmotes()
    {
        // The flag turns repeated calls into no-ops, so Idle does not restart a running fade every
        // frame.
        if (isEmotesEnabled)
            return;

        isEmotesEnabled = true;

        // Stopping by name ends a fade in the other direction started with the same string; the
        // new fade begins from the current weight.
        StopCoroutine("EmoteWeightRoutine");
        StartCoroutine("EmoteWeightRoutine", 1f);
    }

    public void DisableEmotes()
    {
        if (!isEmotesEnabled)
            return;

        isEmotesEnabled = false;

        StopCoroutine("EmoteWeightRoutine");
        StartCoroutine("EmoteWeightRoutine", 0f);
    }

    public void PerformEmote(EmoteIDs emote)
    {
        PerformEmote(emote, false);
    }

    public void PerformEmote(EmoteIDs emote, bool loop)
    {
        if (animator != null && emote != EmoteIDs.Undefined)
        {
            // The ID and loop flag are set before the trigger so they are already in place when
            // the animator reacts to it.
            animator.SetInteger(EmoteIDParam, (int)emote);
            animator.SetBool(EmoteLoopParam, loop);
            animator.SetTrigger(EmoteParam);
        }
    }

    public void CancelEmote()
    {
        animator.SetBool(EmoteLoopParam, false);
        // Resetting the trigger drops an emote that was requested but not yet taken up by the
        // animator.
        animator.ResetTrigger(EmoteParam);
    }

    public void OpenEyes()
    {
        if (!eyesOpen)
        {
            eyesOpen = true;
            SetEyesOpenMaterial();
        }
    }

    public void CloseEyes()
    {
        if (eyesOpen)
        {
            eyesOpen = false;
            isBlinking = false;
            // A fresh interval is drawn and any half-done blink is cleared, so after OpenEyes the
            // next blink waits a full interval.
            blinkTimer = Random.Range(timeBetweenBlinkMin, timeBetweenBlinkMax);
            SetEyesClosedMaterial();
        }
    }

    IEnumerator EmoteWeightRoutine(float targetWeight)
    {
        // Starting from the current weight lets a reversed fade continue from where the previous
        // one stopped; for example, 0.5 to 0 over 0.4 s.
        var currentWeight = animator.GetLayerWeight(1);

        var time = 0f;
        while (time < WEIGHT_LERP_TIME)
        {
            var t = time / WEIGHT_LERP_TIME;
            var weight = Mathf.Lerp(currentWeight, targetWeight, t);
            animator.SetLayerWeight(1, weight);
            time += Time.deltaTime;
            yield return null;
        }
        // The loop ends just short of the target, so the final weight is set explicitly.
        animator.SetLayerWeight(1, targetWeight);
    }

    void SetEyesOpenMaterial()
    {
        if (eyeRenderer != null)
        {
            // sharedMaterials returns a copy of the array, so the changed array has to be assigned
            // back.
            var mats = eyeRenderer.sharedMaterials;
            mats[eyeMaterialIndex] = openedEyesMaterial;
            eyeRenderer.sharedMaterials = mats;
        }
    }

    void SetEyesClosedMaterial()
    {
        if (eyeRenderer != null)
        {
            var mats = eyeRenderer.sharedMaterials;
            mats[eyeMaterialIndex] = closedEyesMaterial;
            eyeRenderer.sharedMaterials = mats;
        }
    }
}
