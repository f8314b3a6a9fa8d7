/*
 * Plays particles and animator parameters for activeTime seconds per interaction and ignores
 * interactions while a run is in progress. OnPlayerInteraction sets isActive and starts the
 * effects; Update counts activeTimer up and stops them once it reaches activeTime.
 */
using UnityEngine;

public class InteractibleParticles : InteractibleObject
{
    public ParticleSystem particles;
    public Animator animator;
    public float activeTime = 1.5f;
    public string animatorTriggerName = string.Empty;
    public string animatorBoolName = string.Empty;

    bool isActive = false;
    float activeTimer = 0f;

    protected void Start()
    {
        // turn off particles
        if (particles != null)
        {
            particles.Stop(true);
        }

        // Start hides the base method, and this call still records the default material the base
        // uses for timed resets.
        base.Start();
    }

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (!isActive)
        {
            isActive = true;

            // start the particles
            if (particles != null)
            {
                particles.Play(true);
            }

            // trigger the animation?
            if (animator != null)
            {
                if (!string.IsNullOrEmpty(animatorTriggerName))
                {
                    animator.SetTrigger(animatorTriggerName);
                }

                if (!string.IsNullOrEmpty(animatorBoolName))
                {
                    animator.SetBool(animatorBoolName, true);
                }
            }

            return base.OnPlayerInteraction(playerObject, interactPos);
        }

        // While active, the base sound and material swap are skipped and false is returned.
        return false;
    }

    protected void Update()
    {
        if (isActive)
        {
            activeTimer += Time.deltaTime;
            
            // With activeTime 1.5, the bool is cleared and the particles stop on the first frame
            // where the sum reaches 1.5. The trigger parameter is not reset here.
            if (activeTimer >= activeTime)
            {
                // turn off the animation
                if (animator != null && !string.IsNullOrEmpty(animatorBoolName))
                {
                    animator.SetBool(animatorBoolName, false);
                }

                // turn off the particles
                if (particles != null)
                {
                    particles.Stop(true);
                }

                activeTimer = 0f;
                isActive = false;
            }
        }

        base.Update();
    }
}
