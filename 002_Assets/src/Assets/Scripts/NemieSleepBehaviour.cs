/*
 * Drops a single nemie to the ground and lets it bounce to rest, with optional sleeping particles
 * attached to it. Initialize spawns and parents the particles, finds the rest height with a
 * downward raycast, and resets the fall state. UpdateBehaviour then applies gravity by hand until
 * the bounce dies out. Abort either stops the particle systems or destroys the spawned object.
 */
using UnityEngine;

public class NemieSleepBehaviour : NemieBehaviour
{
    protected override bool RequireOtherNemie => false;

    public bool fallToGround = true;
    /// <summary>
    /// A value of -1 sets every bit, so by default the ground raycast can hit all layers.
    /// </summary>
    public LayerMask groundLayers = new LayerMask{ value = -1 };
    public float distanceFromGround = 0f;
    public float bounceReflection = 0.5f;
    public GameObject sleepingParticles;

    private Transform mainCamTransform;
    private GameObject spawnedSleepParticles;

    private float velocityY;
    private float heightY;
    private bool isStill;

    private float colliderRadius;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        Initialize(nemie, null, 0f);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        if (this.sleepingParticles != null)
        {
            this.spawnedSleepParticles = GameObject.Instantiate(this.sleepingParticles);
            // The prefab's local pose is read before reparenting and written back afterwards.
            // Assigning a parent keeps the world pose, so this step makes the authored values act
            // as an offset from the nemie instead.
            var localPos = this.spawnedSleepParticles.transform.localPosition;
            var localRot = this.spawnedSleepParticles.transform.localRotation;
            
            this.spawnedSleepParticles.transform.parent = me.transform;
            this.spawnedSleepParticles.transform.localPosition = localPos;
            this.spawnedSleepParticles.transform.localRotation = localRot;
            // Local scale is reset to one so the particles take on the nemie's scale rather than a
            // compensating value.
            this.spawnedSleepParticles.transform.localScale = Vector3.one;
        }

        this.mainCamTransform = null;
        if (GlobalFarmManagers.instance != null)
        {
            this.mainCamTransform = GlobalFarmManagers.instance.farmCamera.camera.transform;
        }

        this.velocityY = 0f;
        this.heightY = me.transform.position.y;

        this.isStill = false;

        // The fallback radius of 0.5 is used when the collider is missing or is not a sphere.
        this.colliderRadius = 0.5f;
        SphereCollider scol = me.GetComponent<Collider>() as SphereCollider;
        if (scol != null)
        {
            this.colliderRadius = scol.radius;
        }

        RaycastHit rayInfo;
        // The ray starts 5 units above the nemie and is 80 long. The rest height is the hit point
        // plus the radius plus distanceFromGround: ground at y 0 with radius 0.5 gives 0.5. On a
        // miss, the current y is kept as the rest height.
        if (Physics.Raycast(me.transform.position + new Vector3(0f, 5f, 0f), Vector3.down, out rayInfo, 80f, (int)this.groundLayers))
        {
            this.heightY = rayInfo.point.y + this.colliderRadius + this.distanceFromGround;
        }
        else
        {
            Debug.LogWarning("Unable to find ground under nemie!", this);
        }
    }

    public override void Abort()
    {
        if (this.spawnedSleepParticles != null)
        {
            // With a ParticleDespawn component, only the playing systems are stopped and the
            // object is not destroyed here. Without one, it is destroyed at once and the reference
            // is cleared.
            var particles = this.spawnedSleepParticles.GetComponent<ParticleDespawn>();
            if (particles != null)
            {
                var systems = this.spawnedSleepParticles.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < systems.Length; i++)
                {
                    if (systems[i].isPlaying)
                    {
                        systems[i].Stop();
                    }
                }
            }
            else
            {
                Destroy(this.spawnedSleepParticles);
                this.spawnedSleepParticles = null;
            }
        }

        this.isStill = false;
        base.Abort();
    }

    protected override void UpdateBehaviour(float dt)
    {
        if (this.fallToGround && !this.isStill)
        {
            // Explicit Euler step: velocity is updated first, then position, using the project's
            // Physics.gravity.
            this.velocityY += Physics.gravity.y * dt;

            Vector3 targetPos = this.rigidbody.position + new Vector3(0f, this.velocityY, 0f) * dt;
            Quaternion targetRotation = Quaternion.LookRotation(mainCamTransform.position - me.transform.position);

            // Below the rest height, the position is clamped and the velocity is reversed and
            // scaled. With bounceReflection 0.5, a landing at -4 becomes 2, the next lands near -2
            // and becomes 1, and so on. Once the speed drops under 0.1 it is zeroed and isStill
            // ends the fall.
            if (targetPos.y < this.heightY)
            {
                targetPos.y = this.heightY;
                this.velocityY *= -this.bounceReflection;
                if (Mathf.Abs(this.velocityY) < 0.1f)
                {
                    this.isStill = true;
                    this.velocityY = 0f;
                }
            }

            this.rigidbody.MovePosition(targetPos);
            this.rigidbody.MoveRotation(targetRotation);
            this.rigidbody.angularVelocity = Vector3.zero;
            // The rigidbody's own velocity is cleared each step, so only this manual integration
            // moves the body.
            this.rigidbody.velocity = Vector3.zero;
        }
    }
}
