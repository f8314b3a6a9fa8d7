/*
 * Splits the base dance time into a sequence of animator bool states. Initialize caps
 * animationCount at the number of params, gives each animation an equal slot, and queues that many
 * consecutive params from a random start. StartDancing switches on the first one. Each later slot
 * switches off the previous bool and switches on the next. Stopping or aborting switches the
 * current one off.
 */
using UnityEngine;
using System.Collections.Generic;

public class NemieRandomDanceBehaviour : NemieDanceBehaviour
{
    public int animationCount = 2;
    public string[] danceBoolParams;

    private string lastPlayedAnimation;
    private Queue<string> playAnimations = new Queue<string>();

    private float subDanceTimer;
    private float timePerDance;
    private int currentDanceIndex = -1;
    protected virtual float SubDanceT 
    { 
        get 
        {
            return subDanceTimer / timePerDance;
        } 
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        if(animationCount > danceBoolParams.Length)
        {
            animationCount = danceBoolParams.Length;
        }

        // For example, a danceTime of 6 with 2 animations gives 3 seconds per slot.
        timePerDance = danceTime / animationCount;

        subDanceTimer = 0f;
        currentDanceIndex = 0;

        InitAnimationData();
    }

    public override void Abort()
    {
        playAnimations.Clear();
        subDanceTimer = 0f;
        currentDanceIndex = -1;
        
        if(lastPlayedAnimation != null)
        {
            animator.SetBool(lastPlayedAnimation, false);
            lastPlayedAnimation = null;
        }

        base.Abort();
    }

    protected override void UpdateBehaviour(float dt)
    {
        base.UpdateBehaviour(dt);

        if(IsDancing)
        {
            subDanceTimer += dt;

            if(subDanceTimer >= timePerDance)
            {
                if(currentDanceIndex < animationCount)
                {
                    // currentDanceIndex limits the calls to animationCount. With 2 queued
                    // animations, the first call plays the second one; the second call finds the
                    // queue empty and only turns the last one off.
                    OnNextDance(currentDanceIndex++);
                }

                // Subtracting instead of zeroing carries any overshoot into the next slot.
                subDanceTimer -= timePerDance;
            }
        }
    }

	protected override void StartDancing ()
	{
		if(animator != null)
		{
			lastPlayedAnimation = playAnimations.Dequeue();

			animator.SetBool(lastPlayedAnimation, true);
		}
	}

	protected override void StopDancing ()
	{
		if(lastPlayedAnimation != null)
		{
			animator.SetBool(lastPlayedAnimation, false);

			lastPlayedAnimation = null;
		}
	}

    protected virtual void OnNextDance(int danceIndex)
    {
        if(lastPlayedAnimation != null)
        {
            animator.SetBool(lastPlayedAnimation, false);

            lastPlayedAnimation = null;
        }

        if(animator != null && playAnimations.Count > 0)
        {
            lastPlayedAnimation = playAnimations.Dequeue();

            animator.SetBool(lastPlayedAnimation, true);
        }
    }

    protected virtual void InitAnimationData()
    {
        int startIndex = Random.Range(0, danceBoolParams.Length);

        for(int i = 0; i < animationCount; i++)
        {
            // The index wraps around the array: with 4 params, a start of 3 and a count of 2, it
            // queues params 3 and 0.
            playAnimations.Enqueue(danceBoolParams[(startIndex + i) % danceBoolParams.Length]);
        }
    }
}
