/*
 * Base class for timed nemie behaviours. Awake disables the component so Update only runs after
 * Initialize. Initialize registers the behaviour with its nemie as the main or a passive
 * behaviour, caches the nemie's transform and rigidbody, starts audio, particles and any
 * background behaviour, then enables it. Update calls UpdateBehaviour each frame until the active
 * time runs out, a required partner nemie is gone or busy, or earlyCancel is set. Abort undoes the
 * registration and effects and disables the component again.
 */
using System;
using UnityEngine;

public abstract class NemieBehaviour : MonoBehaviour
{
    protected Nemie me;
    protected Nemie other;

    public float activeTime = 6f;
    private float activeTimer;

    [HideInInspector] public bool earlyCancel;

    public NemieBehaviour backgroundBehaviour;

    public AudioClip[] audioClips;
    public bool audioLooping;

    public bool playParticles;

    private Transform _meTransform;
    private Rigidbody _meRigidbody;
    /// <summary>
    /// These hide Component.transform and the inherited rigidbody member. Inside subclasses they
    /// therefore refer to the nemie, not to the object carrying this component, and they are only
    /// set after Initialize.
    /// </summary>
    protected Transform transform { get { return _meTransform; } }
    protected Rigidbody rigidbody { get { return _meRigidbody; } }

    public abstract void Initialize(Nemie nemie, Nemie[] nemies);
    protected abstract void UpdateBehaviour(float dt);
    protected virtual bool RequireOtherNemie {  get { return true; } }

    protected virtual bool PassiveBehaviour { get { return false; } }
    protected virtual bool UsePhysics { get { return true; } }

    public virtual bool AbortedByCollision { get { return true; } }
    public virtual bool IsOnGround { get { return false; } }
    
    protected void Awake () 
    {
        enabled = false;
	}

    public virtual void Initialize(Nemie me, Nemie other, float activeTime)
    {
        activeTimer = activeTime;

        if (PassiveBehaviour)
            me.AddPassiveBehaviour(this);
        else
            me.SetBehaviour(this);

        this.me = me;
        this.other = other;

        _meTransform = me.transform;
        _meRigidbody = me.GetComponent<Rigidbody>();

        // Active physics behaviours run the nemie with physics on and gravity off; passive ones
        // leave its physics as it is.
        if (!PassiveBehaviour && UsePhysics)
        {
            me.PhysicsActive = true;
            me.UseGravity = false;
        }

        enabled = true;

        NemieSoundController soundController = me.GetComponentInChildren<NemieSoundController>();
        if (soundController != null)
        {
            AudioClip clip = audioClips.Random();
            if (clip != null)
            {
                if (audioLooping)
                {
                    soundController.GetComponent<AudioSource>().clip = clip;
                    soundController.GetComponent<AudioSource>().loop = true;
                    soundController.GetComponent<AudioSource>().Play();
                }
                else
                    soundController.GetComponent<AudioSource>().PlayOneShot(clip);
            }
        }

        if (playParticles)
            me.NemieParticles(true);

        if (backgroundBehaviour != null)
        {
            if (!backgroundBehaviour.enabled)
            {
                // A background behaviour starts through the two-argument Initialize with a null
                // nemie list, and it must be passive and not yet enabled.
                if (backgroundBehaviour.PassiveBehaviour)
                    backgroundBehaviour.Initialize(me, null);
                else
                    Debug.LogWarning("Background behaviours must be passive.", backgroundBehaviour);
            }
            else
                Debug.LogWarning("Background behaviour is already active. Not allowed.", backgroundBehaviour);
        }
    }

    public virtual void Abort()
    {
        // A second Abort skips this block because me has already been cleared.
        if(me != null)
        {
            NemieSoundController sc = me.GetComponentInChildren<NemieSoundController>();
            if (audioLooping && sc != null)
                sc.GetComponent<AudioSource>().Stop();

            if (playParticles)
                me.NemieParticles(false);

            if (PassiveBehaviour)
                me.RemovePassiveBehaviour(this);
            else
                me.ResetBehaviour();
        }

        if (backgroundBehaviour != null && backgroundBehaviour.enabled)
            backgroundBehaviour.Abort();

        me = null;
        other = null;
        enabled = false;
    }

    void Update()
    {
        // The timer is checked before UpdateBehaviour runs and decremented after, so an active
        // time of zero aborts on the first frame with no update. earlyCancel is cleared after
        // Abort so the component can be initialized again.
        if (activeTimer <= 0f || (RequireOtherNemie && (other == null || other.IsBusyWithoutBehaviour)) || earlyCancel)
        {
            Abort();
            earlyCancel = false;
            return;
        }

        float dt = Time.deltaTime;

        UpdateBehaviour(dt);

        activeTimer -= dt;
    }

    public virtual bool OnCollidedWith(Nemie nemie, Vector3 relativeVelocity)
    {
        return true;
    }

    public virtual bool OnCollided(GameObject other, Vector3 relativeVelocity)
    {
        return false;
    }
}
