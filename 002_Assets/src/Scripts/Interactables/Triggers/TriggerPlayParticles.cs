/*
 * Plays the particle system and reports done only once it stops playing.
 */
using UnityEngine;

public class TriggerPlayParticles : BaseTrigger
{
    public ParticleSystem particles;

    protected override void OnTriggered()
    {
        particles.Play();
    }

    public override bool IsTriggerDone()
    {
        return !particles.isPlaying;
    }
}
