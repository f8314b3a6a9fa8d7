/*
 * A nemie behaviour that spawns instantiatePrefab instantiateCount times, instantiateCooldown
 * seconds apart, in front of the nemie, without needing a partner nemie. Each spawn can also play
 * a sound, particles and an animator trigger, and can push the spawner back.
 */
using UnityEngine;

public class InstantiateObjectBehaviour : NemieBehaviour
{
    public GameObject instantiatePrefab;
    public int instantiateCount;
    public float forwardOffset = 0.5f;
    public float instantiateCooldown;
    public AudioClip instantiateSound;
    public ParticleSystem instantiateParticles;
    public string instantiateAnimationTriggerName;

    public bool applyForceToSpawner;

    private int instantiatedCount;
    private float instantiateTimer;

    private Animator animator;

    protected override bool RequireOtherNemie { get { return false; } }

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        // The active time is exactly count times cooldown. Example: 3 spawns with a 0.5 s cooldown
        // give 1.5 s. Because the timer starts at zero, spawns happen on the first frame and then
        // near 0.5 s and 1.0 s.
        Initialize(nemie, null, instantiateCount * instantiateCooldown);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);
        animator = me.GetComponentInChildren<Animator>();
        instantiateTimer = 0f;
        instantiatedCount = 0;
    }

    protected override void UpdateBehaviour(float dt)
    {
        instantiateTimer -= dt;

        if (instantiatedCount < instantiateCount)
        {
            if (instantiateTimer <= 0f)
            {
                instantiateTimer += instantiateCooldown;

                InstantiateObject();
                DoInstantiateSound();
                DoInstantiateParticles();

                if (applyForceToSpawner)
                    me.GetComponent<Rigidbody>().AddExplosionForce(5f, transform.position + transform.forward * forwardOffset, 1.5f);

                if (animator != null && instantiateAnimationTriggerName.Length > 0)
                    animator.SetTrigger(instantiateAnimationTriggerName);

                instantiatedCount++;
            }
        }
    }

    public override void Abort()
    {
        base.Abort();
    }

    void InstantiateObject()
    {
        // transform here is the base class property, which returns the nemie's transform, so the
        // position and the direction both come from the nemie.
        Instantiate(instantiatePrefab, me.transform.position + transform.forward * forwardOffset, me.transform.rotation);
    }

    void DoInstantiateSound()
    {
        if (instantiateSound != null)
            GlobalCustomSound.PlayClipAtPoint(instantiateSound, me.transform.position, 1f, 10f, 250f, 93f, 1f, "global");
    }

    void DoInstantiateParticles()
    {
        if (instantiateParticles != null)
            instantiateParticles.Play(true);
    }
}
