/*
 * Slides a set of transforms out along each one's local up axis, holds them there, and slides them
 * back, reporting not done until the cycle ends. Start works out an in and an out position per
 * transform in parent space. OnTriggered resets the cycle, and Update steps through out, hold and
 * in via moveStep, lerping between the stored positions with the curves.
 */
using UnityEngine;

public class TriggerMoveSpike : BaseTrigger
{
    public Transform[] moveTransforms;
    public float moveLength = 1f;
    public float moveTime = 1f;
    public float stayOutTime = 1f;
    public AnimationCurve moveOutCurve;
    public AnimationCurve moveInCurve;
    public bool startInside = true;


    bool isActive = false;
    /// <summary>
    /// Both arrays are indexed like moveTransforms and hold parent local positions; each transform
    /// needs a parent for Start to compute them.
    /// </summary>
    Vector3[] originalPositions;
    Vector3[] outPositions;
    float moveTimer = 0f;
    int moveStep = 0;


    void Start()
    {
        originalPositions = new Vector3[moveTransforms.Length];
        outPositions = new Vector3[moveTransforms.Length];

        if (startInside)
        {
            // record where the spikes currently are
            for (int i = 0; i < originalPositions.Length; i++)
            {
                originalPositions[i] = moveTransforms[i].localPosition;
            }

            // slide the positions outwards so we can fake moving them in/out
            Vector3 outPos = new Vector3(0, moveLength, 0);

            for (int i = 0; i < outPositions.Length; i++)
            {
                // TransformPoint applies the transform's own scale and rotation, so a local Y
                // scale of 2 with moveLength 1 moves the piece 2 units along its up axis in parent
                // space.
                Vector3 worldPos = moveTransforms[i].TransformPoint(outPos);
                outPositions[i] = moveTransforms[i].parent.InverseTransformPoint(worldPos);
            }
        }
        else
        {
            // set the out points to where the pieces are
            for (int i = 0; i < outPositions.Length; i++)
            {
                outPositions[i] = moveTransforms[i].localPosition;
            }

            // move them in hidden
            Vector3 inPos = new Vector3(0, -moveLength, 0);

            for (int i = 0; i < originalPositions.Length; i++)
            {
                originalPositions[i] = moveTransforms[i].TransformPoint(inPos);
                originalPositions[i] = moveTransforms[i].parent.InverseTransformPoint(originalPositions[i]);

                // When starting outside, pieces are snapped to their hidden in position at once,
                // so the first trigger moves them out from there.
                moveTransforms[i].localPosition = originalPositions[i];
            }
        }
    }

    protected override void OnTriggered()
    {
        isActive = true;
        moveTimer = 0f;
        // Triggering mid cycle restarts at step 0, and the next frame lerps from the in positions
        // wherever the pieces are.
        moveStep = 0;
    }

    void Update()
    {
        if (isActive)
        {
            moveTimer += Time.deltaTime;

            if (moveStep == 0)
            {
                // moving out
                float value = moveTimer / moveTime;

                if (value < 1f)
                {
                    // The curve maps the elapsed fraction to a lerp amount; for example, moveTime
                    // 1 at 0.5 seconds evaluates the curve at 0.5. Lerp clamps its amount to 0..1,
                    // so curve overshoot cannot push pieces past the ends.
                    value = moveOutCurve.Evaluate(value);

                    for (int i = 0; i < moveTransforms.Length; i++)
                    {
                        moveTransforms[i].localPosition = Vector3.Lerp(originalPositions[i], outPositions[i], value);
                    }
                }
                else
                {
                    // done! stick at the end
                    for (int i = 0; i < moveTransforms.Length; i++)
                    {
                        moveTransforms[i].localPosition = outPositions[i];
                    }

                    moveStep++;
                    // Time beyond moveTime in the finishing frame is dropped when the timer resets
                    // for the next step.
                    moveTimer = 0f;
                }
            }
            else if (moveStep == 1)
            {
                // waiting out
                if (moveTimer >= stayOutTime)
                {
                    moveStep++;
                    moveTimer = 0f;
                }
            }
            else
            {
                // moving in
                float value = moveTimer / moveTime;

                if (value < 1f)
                {
                    value = moveInCurve.Evaluate(value);

                    for (int i = 0; i < moveTransforms.Length; i++)
                    {
                        moveTransforms[i].localPosition = Vector3.Lerp(outPositions[i], originalPositions[i], value);
                    }
                }
                else
                {
                    // done! stick at the end
                    for (int i = 0; i < moveTransforms.Length; i++)
                    {
                        moveTransforms[i].localPosition = originalPositions[i];
                    }

                    isActive = false;
                    moveTimer = 0f;
                }
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return !isActive;
    }
}
