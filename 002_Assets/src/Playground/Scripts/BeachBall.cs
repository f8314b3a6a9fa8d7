/*
 * Makes a ball bob on the water when the player touches it. When the ball is idle, Bounce turns
 * off the FloatingObject drift and gives the ball a downward push. FixedUpdate first eases that
 * push in over startDuration. It then runs a vertical simulation around the starting height, which
 * acts as the water surface: gravity, an upward push that grows with depth, damping, a splash on
 * each entry and random spin. ResetBall hands control back to FloatingObject once the ball is
 * close to its start height and slow.
 */
using UnityEngine;

public class BeachBall : InteractibleObject
{
    public FloatingObject floatingObj;
    public float startDuration = 0.5f;
    public float gravity = 9.82f;
    public float pushDownVelocity = 10f;
    public float stillVelocityThreshold = 0.1f;
    public float stillHeightThreshold = 1.0f;
    public float waterReflectPower = 0.1f;
    public float airResistance = 0.99f;
    public float waterResistance = 0.99f;
    public Vector3 spinAxis = Vector3.zero;
    public float extraSpeedModifier = 1.5f;

    public AudioClip splashSound = null;
    public GameObject splashEffect = null;
    public Transform splashEffectOrigin = null;

    public bool debug = false;

    bool isActive = false;
    bool isStarting = false;

    float startTime = 0;
    float velocity = 0f;
    Vector3 originalPosition = Vector3.zero;
    bool wasInWater = false;

    public float smoothTime = 1.0f;

    Vector3 spinVelocity = Vector3.zero;

	// Use this for initialization
	void Awake()
    {
        // The y of this position is both the water line and the rest height used by the stop test.
        originalPosition = transform.position;
    }
	
	void FixedUpdate()
    {
        if (isActive)
        {
            float dt = Time.deltaTime;

            if (!isStarting)
            {
                float gravityVelocity = gravity * dt;
                velocity -= gravityVelocity;

                // velocity + gravityVelocity is the speed before this step's gravity. The ball
                // keeps moving unless it is within stillHeightThreshold of the start height and
                // also slower than stillVelocityThreshold.
                if (Mathf.Abs(transform.position.y - originalPosition.y) > stillHeightThreshold || Mathf.Abs(velocity + gravityVelocity) > stillVelocityThreshold)
                {
                    if (debug)
                    {
                        Debug.Log("Velocity: " + Mathf.Abs(velocity + gravityVelocity) + " HeightDiff: " + Mathf.Abs(transform.position.y - originalPosition.y));
                    }

                    if (transform.position.y < originalPosition.y)
                    {
                        float depth = originalPosition.y - transform.position.y;
                        // With the defaults, a depth of 2 adds 0.1 × 0.2 = 0.02 per second, scaled
                        // by dt, before the water damping is applied.
                        velocity += waterReflectPower * (depth * 0.1f) * dt;
                        velocity *= waterResistance;
                        spinVelocity *= waterResistance;
                    }
                    else if (velocity > 0f)
                    {
                        // In air only upward motion is damped, so a falling ball keeps all of its
                        // speed.
                        velocity *= airResistance;
                        spinVelocity *= airResistance;
                    }

                    transform.position += new Vector3(0f, velocity * dt, 0f);

                    if (transform.position.y < originalPosition.y)
                    {
                        // wasInWater makes the splash fire once for each entry below the surface.
                        // It is cleared again when the ball rises above.
                        if (!wasInWater)
                        {
                            wasInWater = true;

                            // The volume scales with impact speed: a speed of 10 gives 0.5, and 20
                            // or more gives 1.
                            float volume = Mathf.Clamp01(Mathf.Abs(velocity) / 20f);

                            // Splash sound and effect
                            if (splashSound != null)
                            {
                                GlobalCustomSound.PlayClipAtPoint(splashSound, transform.position, volume, 10f, 250f, 93f, 1f, "global");
                            }

                            if (splashEffect != null)
                            {
                                Vector3 spawnPos;

                                if (splashEffectOrigin != null)
                                {
                                    spawnPos = splashEffectOrigin.position;
                                }
                                else
                                {
                                    spawnPos = transform.position;
                                }

                                Instantiate(splashEffect, spawnPos, splashEffect.transform.rotation);
                            }
                        }
                    }
                    else
                    {
                        if (wasInWater)
                        {
                            wasInWater = false;
                        }
                    }

                    // Spin only while there is enough movement
                    spinVelocity += Random.rotationUniform * spinAxis * Mathf.Abs(velocity) * dt;
                    // Random.rotationUniform times spinAxis turns the axis in a random direction.
                    // The spin added grows with vertical speed, and a zero spinAxis gives no spin.
                    transform.Rotate(spinVelocity * dt);
                }
                else
                {
                    ResetBall();
                }
            }
            else
            {
                startTime += Time.deltaTime;
                // The progress ramps from 0 to 1. With startDuration 0.5, after 0.25 s the move is
                // half of velocity·dt. Gravity is not applied in this phase.
                float progress = startTime / startDuration;

                if (progress < 1f)
                {
                    transform.position += new Vector3(0f, (velocity * dt) * progress, 0f);
                }
                else
                {
                    isStarting = false;
                }
            }
        }
    }

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (!isActive) // Not being played with yet
        {
            Bounce();
            base.OnPlayerInteraction(playerObject, interactPos);
        }
        else // Already being played with
        {
            if (interactionSound != null)
            {
                GlobalCustomSound.Play2DClip(interactionSound, Vector3.zero, 1f, "global");
            }

            // Add a little bit of power
            velocity *= extraSpeedModifier;
        }

        return true;
    }

    void Bounce()
    {
        isActive = true;

        isStarting = true;
        startTime = 0f;

        // FloatingObject writes the position every frame, so it must be off while this script
        // moves the ball. Re-enabling it in ResetBall runs its OnEnable, which takes the current
        // position as its new origin.
        floatingObj.enabled = false;
        velocity = -pushDownVelocity;

        wasInWater = false;
    }

    void ResetBall()
    {
        isActive = false;

        floatingObj.enabled = true;
    }
}
