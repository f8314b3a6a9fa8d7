/*
 * Blows nearby nemies away as part of a dance. Initialize keeps the candidate array. StartDancing
 * plays the particles and gives each free nemie a blow-away behaviour that lasts danceTime and
 * points away from the dancer, tilted upward.
 */
using UnityEngine;

public class NemieWindBlowBehavior : NemieDanceBehaviour
{
    protected override bool RequireOtherNemie => false;

    public ParticleSystem windBlowingParticles;
    public float windForce = 5f;

    private Nemie[] blowAwayNemies;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        this.blowAwayNemies = nemies;
        base.Initialize(nemie, nemies);
    }

    protected override void StartDancing()
    {
        base.StartDancing();

        if (this.windBlowingParticles != null)
        {
            this.windBlowingParticles.Play(true);
        }

        for (int i = 0; i < this.blowAwayNemies.Length; i++)
        {
            // Null or busy nemies are skipped.
            if (this.blowAwayNemies[i] != null && !this.blowAwayNemies[i].IsBusy)
            {
                var nemieBeh = this.blowAwayNemies[i].gameObject.GetOrAddComponent<NemieWindBlowAwayBehavior>();
                nemieBeh.Initialize(this.blowAwayNemies[i], this.me, this.danceTime);

                Vector3 direction = this.blowAwayNemies[i].transform.position - me.transform.position;
                direction = direction.normalized;
                
                // Adding 0.5 to y and normalizing again tilts the push upward: a flat (1,0,0)
                // becomes about (0.89,0.45,0).
                direction.y += 0.5f;
                direction = direction.normalized;

                nemieBeh.windVector = direction * this.windForce;
            }
        }
    }

    protected override void StopDancing()
    {
        if (this.windBlowingParticles != null)
        {
            this.windBlowingParticles.Stop(true);
        }

        this.blowAwayNemies = null;
        
        base.StopDancing();
    }
}
