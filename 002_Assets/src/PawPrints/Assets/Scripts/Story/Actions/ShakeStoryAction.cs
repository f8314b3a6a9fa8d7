/*
 * Moves an actor's local position back and forth for a set time, then eases it back to where it
 * started. ExecuteAction records the start position and arms the shake. Update then runs two timed
 * phases while the base class marks the action active. IsActionDone reports true only once both
 * phases have finished.
 */
using UnityEngine;

public class ShakeStoryAction : StoryAction
{
    /// <summary>
    /// Seconds spent lerping from the last shake offset back to the start position.
    /// </summary>
    private const float ResetTime = 0.25f;
    public Transform actor;
    public float shakeTime = 2f;
    public Vector2 shakeXlimit = new Vector2(-1f, 1f);
    public Vector2 shakeYlimit = new Vector2(-1f, 1f);
    public Vector2 shakeZlimit = new Vector2(-1f, 1f);
    public float shakeXfrequency = 1f;
    public float shakeYfrequency = 1f;
    public float shakeZfrequency = 1f;
    
    private bool isShaking;
    private bool shakingDone;
    private bool resetDone;
    private float shakeTimer;

    private Vector3 initPosition = Vector3.zero;
    private Vector3 resetStartPos = Vector3.zero;

    public override void InitializeAction(bool repeated)
    {
        isShaking = false;
        shakingDone = false;
        resetDone = false;

        if (actor == null)
        {
            Debug.LogError("ShakeStoryAction does not have an actor setup!", this);
        }
    }

    public override void ExecuteAction()
    {
        isShaking = true;
        shakingDone = false;
        resetDone = false;
        shakeTimer = 0f;

        // Every frame's offset is added to this captured position, so any other movement of the
        // actor during the shake is overwritten.
        initPosition = actor.localPosition;
    }

    protected void Update()
    {
        // Do some shaky shakey stuff..
        if (ActionActive && isShaking)
        {
            if (!shakingDone)
            {
                shakeTimer += Time.deltaTime;
                shakingDone = shakeTimer >= shakeTime;

                if (!shakingDone)
                {
                    // dt times frequency times shakeTime equals shakeTimer times frequency, so
                    // each axis follows a triangle wave with a period of 1/frequency seconds. With
                    // frequency 1 and limits -1..1, the offset is -1 at 0 s, 0 at 0.25 s and 1 at
                    // 0.5 s.
                    float dt = shakeTimer / shakeTime;
                    float nX = Mathf.Lerp(shakeXlimit.x, shakeXlimit.y, Mathf.PingPong(dt * (shakeXfrequency * shakeTime), 0.5f) * 2f);
                    float nY = Mathf.Lerp(shakeYlimit.x, shakeYlimit.y, Mathf.PingPong(dt * (shakeYfrequency * shakeTime), 0.5f) * 2f);
                    float nZ = Mathf.Lerp(shakeZlimit.x, shakeZlimit.y, Mathf.PingPong(dt * (shakeZfrequency * shakeTime), 0.5f) * 2f);

                    actor.localPosition = initPosition + new Vector3(nX, nY, nZ);
                }
                else
                {
                    // The timer is reused for the return phase. That phase starts from wherever
                    // the last shake frame left the actor.
                    shakeTimer = 0f;
                    resetDone = false;
                    resetStartPos = actor.localPosition;
                }
            }
            else if (!resetDone)
            {
                shakeTimer += Time.deltaTime;
                resetDone = shakeTimer >= ResetTime;

                if (!resetDone)
                {
                    float dt = shakeTimer / ResetTime;
                    actor.localPosition = Vector3.Lerp(resetStartPos, initPosition, dt);
                }
                else
                {
                    // Snap exactly to the start so no lerp remainder is left.
                    actor.localPosition = initPosition;
                }
            }
        }
    }

    public override bool IsActionDone()
    {
        // isShaking keeps an action that was initialized but never executed from counting as done.
        return isShaking && shakingDone && resetDone;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        isShaking = false;
        shakingDone = false;
        resetDone = false;

        base.DeinitializeAction(reset);
    }
}
