/*
 * A nemie behaviour in which balls are thrown at the nemie from just behind the camera, and the
 * nemie reacts to being hit. UpdateBehaviour throws spawnCount balls with a delay that shrinks by
 * spawnDelayDecrease after each throw. While physics is off, it steers the nemie back to its start
 * and turns it toward the camera with a dizzy wobble. OnCollided passes each hit to
 * PhysicsHitResponse, which turns physics on and knocks the nemie away. After regainControlTime,
 * steering resumes unless the hit count has passed hitLoseControlTreshold. The projectile helpers
 * compute the launch angle.
 */
using UnityEngine;

public class NemieAppleBehaviour : NemieBehaviour
{
    public int spawnCount;
    public float spawnDelay;
    public float spawnDelayDecrease;
    public float ballForce = 200f;
    public float ballTorque = 50f;
    public GameObject[] ballPrefabs;
    public GameObject dizzyObject;
    public AudioClip[] nemieHitSound;

    protected override bool RequireOtherNemie { get { return false; } }

    public int hitLoseControlTreshold = 3;
    private int hitCount;
    public float lostControlTime = 4f;
    public float hitRotationModifier = 5f;
    public float regainPositionSpeed = 2f;
    public float regainControlTime = 0.4f;
    private int spawnedCount;
    private float timer;
    private float actualSpawnDelay;
    private float lastSpawnTime;
    private Vector3 hitPosition = Vector3.zero;
    private bool regainControlAfterHit;
    private bool completelyLostControl;
    private float lostControlAt;
    private bool dizzyRotating;
    private Quaternion targetRotation = Quaternion.identity;
    private Vector3 targetPosition = Vector3.zero;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        // Example: 5 balls, a 1 s delay, a 0.1 s decrease and a 4 s lostControlTime give 5 + 4 -
        // 0.5 = 8.5 s.
        Initialize(nemie, null, spawnCount * spawnDelay + lostControlTime - spawnCount * spawnDelayDecrease);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        lastSpawnTime = 0f;
        timer = 0f;
        hitCount = 0;
        spawnedCount = 0;
        actualSpawnDelay = spawnDelay;
        regainControlAfterHit = false;
        lostControlAt = 0f;
        dizzyRotating = false;
        completelyLostControl = false;

        if (dizzyObject != null)
            dizzyObject.SetActive(false);

        targetPosition = me.transform.position;
        // The rest pose is the spot where the behaviour starts, facing the camera. UpdateBehaviour
        // steers back to it whenever physics is off.
        targetRotation = Quaternion.LookRotation(Camera.main.transform.position - me.transform.position);

        base.Initialize(me, other, activeTime);
    }

    /// <summary>
    /// With this false, the base Initialize leaves physics off; it is only switched on by a hit.
    /// </summary>
    protected override bool UsePhysics {  get { return false; } }

    public override bool OnCollidedWith(Nemie nemie, Vector3 relativeVelocity)
    {
        return false;
    }

    public override bool OnCollided(GameObject other, Vector3 relativeVelocity)
    {
        me.NemieParticles(true);

        if (!completelyLostControl && nemieHitSound.Length > 0)
            GlobalCustomSound.PlayClipAtPoint(nemieHitSound.Random(), me.transform.position, 1f, 10f, 250f, 93f, 1f, "global");

        hitCount++;
        // With the default threshold of 3, hits one to three can be recovered from, and the fourth
        // sets completelyLostControl.
        PhysicsHitResponse(other.transform.position, relativeVelocity, hitRotationModifier, hitCount <= hitLoseControlTreshold);

        return false;
    }

    protected override void UpdateBehaviour(float dt)
    {
        timer += dt;

        if (spawnedCount < spawnCount)
        {
            float sinceLastSpawn = timer - lastSpawnTime;
            // With the numbers above, the gaps are 1.0, 0.9, 0.8, 0.7 and 0.6 s. If the delay
            // falls below zero, each later frame throws one ball until spawnCount is reached.
            if (sinceLastSpawn > actualSpawnDelay)
            {
                SpawnBall(me.transform.position, ballPrefabs.Random());
                spawnedCount++;
                lastSpawnTime = timer;
                actualSpawnDelay -= spawnDelayDecrease;
            }
        }

        if (!me.PhysicsActive)
        {
            if (dizzyRotating)
            {
                Quaternion lookRotation = Quaternion.LookRotation(Camera.main.transform.position - me.transform.position);
                // The offset circles the camera direction with amplitudes 0.5 and 0.7 against a
                // depth of 1, so the look direction tilts at most about 41 degrees from the
                // camera.
                Vector3 offset = new Vector3(Mathf.Cos(timer * 0.8f) * 0.5f, Mathf.Sin(timer * 1.1f) * 0.7f, 1f);
                Vector3 dir = lookRotation * offset;
                targetRotation = Quaternion.LookRotation(dir);
            }

            // Steering turns at up to 180 degrees per second and stops within 1 degree and 0.2
            // units of the target.
            if (Quaternion.Angle(me.transform.rotation, targetRotation) > 1f)
                me.transform.rotation = Quaternion.RotateTowards(me.transform.rotation, targetRotation, 180f * dt);

            if (Vector3.Distance(me.transform.position, targetPosition) >= 0.2f)
                me.transform.position = Vector3.MoveTowards(me.transform.position, targetPosition, regainPositionSpeed * dt);
        }

        if (regainControlAfterHit && !completelyLostControl)
        {
            float sinceHit = timer - lostControlAt;
            // Once regainControlTime has passed since the recorded hit, physics turns off, the
            // dizzy marker appears and steering takes over.
            if (sinceHit >= regainControlTime)
            {
                me.PhysicsActive = false;
                regainControlAfterHit = false;
                if (dizzyObject != null)
                    dizzyObject.SetActive(true);
            }
        }
    }

    private void PhysicsHitResponse(Vector3 otherPosition, Vector3 relativeVelocity, float rotationModifier = 1f, bool reset = false)
    {
        // A near-zero relative velocity (speed below about 0.32) is replaced by a speed of 5 away
        // from the other object. When the two positions nearly coincide, the nemie is instead
        // stepped one unit backward and given a random direction.
        if(relativeVelocity.sqrMagnitude < 0.1f)
        {
            Vector3 dirOutward = transform.position - otherPosition;
            if (dirOutward.sqrMagnitude > 0.1f)
            {
                relativeVelocity = dirOutward.normalized;
                relativeVelocity *= 5f;
            }
            else
            {
                transform.position -= transform.forward;
                relativeVelocity = Random.rotation * Vector3.forward * 5f;
            }
        }

        if (dizzyObject != null)
            dizzyObject.SetActive(false);

        // A hit landing while a recovery is already pending neither moves lostControlAt nor
        // extends the recovery window.
        if (reset && !regainControlAfterHit)
        {
            hitPosition = me.transform.position;
            Debug.DrawLine(hitPosition, hitPosition + relativeVelocity, Color.green, 2f);
            lostControlAt = timer;
            regainControlAfterHit = true;
        }
        else if(!reset)
        {
            completelyLostControl = true;
        }

        me.PhysicsActive = true;
        me.GetComponent<Rigidbody>().velocity = relativeVelocity;
        dizzyRotating = true;

        // rigidbody is the base class property holding the nemie's own Rigidbody, the same one
        // whose velocity is set above.
        rigidbody.angularVelocity = Random.insideUnitSphere * me.settings.rotationForceModifier * rotationModifier;
    }

    GameObject SpawnBall(Vector3 target, GameObject prefab)
    {
        Vector3 spawn = GetBallSpawnPosition();
        GameObject go = Instantiate(prefab, spawn, Quaternion.identity);
        if (go.GetComponent<Rigidbody>() != null)
        {
            // from http://forum.unity3d.com/threads/adding-force-towards-a-target-world-position.87138/
            Vector3 fromAtoB = (target - spawn).normalized;
            Vector3 fromAtoB_XZ = new Vector3(fromAtoB.x, 0f, fromAtoB.z);
            // Rotating the horizontal direction about this axis by a positive angle tilts it
            // upward. The 0 returned for an unreachable target gives a flat throw.
            Vector3 axis = Vector3.Cross(fromAtoB_XZ, Vector3.up);
            float requiredAngle = CalculateRequiredAngle(spawn, target, ballForce);
            Vector3 upwardsRotated = Quaternion.AngleAxis(requiredAngle, axis) * fromAtoB_XZ;
            Debug.DrawLine(spawn, spawn + fromAtoB, Color.white, spawnDelay);
            Debug.DrawLine(spawn, spawn + fromAtoB_XZ, Color.red, spawnDelay);
            Debug.DrawLine(spawn, spawn + upwardsRotated, Color.green, spawnDelay);

            // With VelocityChange, ballForce acts directly as the launch speed, which matches the
            // speed passed to CalculateRequiredAngle.
            Vector3 force = upwardsRotated.normalized * ballForce;
            go.GetComponent<Rigidbody>().AddForce(force, ForceMode.VelocityChange);
            go.GetComponent<Rigidbody>().AddTorque(Random.insideUnitSphere * ballTorque);
        }

        return go;
    }

    Vector3 GetForwardVector(Quaternion quat)
    {
        // Expands quat * Vector3.forward from the quaternion components.
        return new Vector3(2 * (quat.x * quat.z + quat.w * quat.y), 2 * (quat.y * quat.z - quat.w * quat.x), 1 - (2 * ((quat.x * quat.x) + (quat.y * quat.y))));
    }

    public float CalculateRequiredVelocity(Vector3 spawnPoint, Vector3 targetPoint, float angle)
    {
        float gravity = Physics.gravity.magnitude;
        Vector3 dif = targetPoint - spawnPoint;
        float yOffset = dif.y;
        dif.y = 0;

        float distance = dif.magnitude;
        float angleRad = angle * Mathf.Deg2Rad;
        float angleTan = Mathf.Tan(angleRad);
        dif.y = distance * angleTan;
        distance += yOffset / angleTan;
        // Example: a target 10 units away on level ground at 45 degrees with gravity 9.81 needs
        // sqrt(98.1), about 9.9. A target low enough to make the adjusted distance negative yields
        // NaN.
        float velocity = Mathf.Sqrt(distance * gravity / Mathf.Sin(2 * angleRad));

        return velocity;
    }

    public float CalculateRequiredAngle(Vector3 spawnPoint, Vector3 targetPoint, float velocity)
    {
        float gravity = Physics.gravity.magnitude;
        Vector3 dif = targetPoint - spawnPoint;
        float yOffset = dif.y;
        dif.y = 0;

        float distance = dif.magnitude;

        // https://en.wikipedia.org/wiki/Projectile_motion#Angle_.CE.B8_required_to_hit_coordinate_.28x.2Cy.29
        float velPow2 = velocity * velocity;
        float velPow4 = velocity * velocity * velocity * velocity;
        float distPow2 = distance * distance;
        float delta = velPow4 - gravity * (gravity * distPow2 + 2 * yOffset * (velocity * velocity));
        if (delta < 0)
            return 0;
        // The minus root picks the lower of the two trajectories. Example: speed 10, distance 5
        // and a level target give delta of about 10000 - 2406 = 7594, so the angle is atan(0.262),
        // about 14.7 degrees.
        float angle = Mathf.Atan((velPow2 - Mathf.Sqrt(delta)) / (gravity * distance));
        return angle * Mathf.Rad2Deg;
    }

    Vector3 GetBallSpawnPosition()
    {
        Camera mainCam = Camera.main;
        // One unit behind the camera, then spread up to 2 units along its right and up axes.
        Vector3 behind = mainCam.transform.position + -mainCam.transform.forward;
        float randX = Random.Range(-2f, 2f);
        float randY = Random.Range(-2f, 2f);
        Vector3 right = behind + mainCam.transform.right * randX + mainCam.transform.up * randY;
        return right;
    }
}
