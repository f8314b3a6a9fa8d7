/*
 * Spins a group of nemies in a rising ring around their average position. The group Initialize
 * finds the centroid, adds or reuses this component on each other nemie, and chains each to a
 * partner for collision ignoring. It gives each nemie an evenly spaced start angle through Setup,
 * then spawns the effect and sound at the centroid. UpdateBehaviour raises the spin speed up to a
 * cap, lifts the ring at a fixed rate, and eases each rigidbody toward its point on the ring.
 */
using UnityEngine;

public class NemieTurnadoBehaviour : NemieBehaviour
{
    private const float DegreesAcceleration = 100f;
    private const float MaxDegreesSpeed = 360f;
    private const float HeightPerSec = 0.35f;
    private const float Radius = 1.5f;
    private const float SmoothTime = 0.3f;
    private const float RotationSpeed = 3f;

    public GameObject effectPrefab;
    public AudioClip effectSound;

    private Vector3 origin = Vector3.zero;

    private float angle = 0f;
    private float height = 0f;
    private float speed = 0f;

    private Vector3 smoothVel = Vector3.zero;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        var avgPos = nemie.transform.position;
        for (int i = 0; i < nemies.Length; i++)
        {
            avgPos += nemies[i].transform.position;
        }
        // The centroid counts the caller plus every array entry, so positions at x 0, 2 and 4 give
        // x 2. The array needs at least one entry because nemies[0] is read next.
        avgPos /= (nemies.Length + 1);

        // The caller partners the first entry, each entry i partners entry i+1, and the last
        // partners the caller, closing the chain into a loop.
        Initialize(nemie, nemies[0], this.activeTime);

        Setup(avgPos, 0, nemies.Length + 1);

        for (int i = 0; i < nemies.Length; i++)
        {
            // The caller takes index 0 and entry i takes i+1, so three nemies start at 0, 120 and
            // 240 degrees.
            var nemieBehav = nemies[i].gameObject.GetOrAddComponent<NemieTurnadoBehaviour>();
            nemieBehav.Initialize(nemies[i], (i == nemies.Length - 1) ? nemie : nemies[i + 1], this.activeTime);
            nemieBehav.Setup(avgPos, i + 1, nemies.Length + 1);
        }

        if (this.effectPrefab != null)
        {
            Instantiate(this.effectPrefab, avgPos, Quaternion.identity);
        }

        if (this.effectSound != null)
        {
            GlobalCustomSound.PlayClipAtPoint(this.effectSound, avgPos, 1f, 10f, 250f, 93f, 1f, "global");
        }
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        me.IgnoreCollision(other);
        other.IgnoreCollision(me);

        this.origin = Vector3.zero;
        this.angle = 0f;
        this.height = 0f;
        this.speed = 0f;
        this.smoothVel = Vector3.zero;
    }

    public override void Abort()
    {
        me.CollideWith(other);
        other.CollideWith(me);
        
        base.Abort();
    }

    public void Setup(Vector3 origin, int index, int count)
    {
        // The start angle is the index's fraction of the count times 360. Index 1 of 4 gives 90
        // degrees, which the other overload converts to radians.
        float startAngle = ((float)index / count) * MaxDegreesSpeed;

        Setup(origin, startAngle);
    }

    public void Setup(Vector3 origin, float startAngle)
    {
        this.origin = origin;
        this.angle = startAngle * Mathf.Deg2Rad;
    }

    protected override void UpdateBehaviour(float dt)
    {
        // Speed grows by 100 degrees per second each second, so it reaches the 360 cap after 3.6
        // s.
        this.speed += DegreesAcceleration * dt;
        if (this.speed > MaxDegreesSpeed)
        {
            this.speed = MaxDegreesSpeed;
        }

        this.angle += this.speed * Mathf.Deg2Rad * dt;
        this.height += HeightPerSec * dt;

        while (this.angle > MaxDegreesSpeed)
        {
            this.angle -= MaxDegreesSpeed;
        }

        // The ring has a radius of 1.5 in x and z, and height grows 0.35 per second: after 4 s a
        // nemie is 1.4 above the origin.
        var localPos = new Vector3(Mathf.Cos(this.angle) * Radius, this.height, Mathf.Sin(this.angle) * Radius);
        var targetPos = this.origin + localPos;

        // The facing target is the ring's center at the current height, so each nemie turns
        // inward.
        var targetCamPos = origin + new Vector3(0, this.height, 0);
        var flatTargetCamPos = targetCamPos - me.transform.position;

        var targetRotation = Quaternion.LookRotation(flatTargetCamPos);

        this.rigidbody.MovePosition(Vector3.SmoothDamp(this.rigidbody.position, targetPos, ref this.smoothVel, SmoothTime));
        // Turn rate scales with spin speed. At the cap it reaches 3 * 360 = 1080 degrees per
        // second.
        this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.transform.rotation, targetRotation, RotationSpeed * this.speed * Time.deltaTime));
        this.rigidbody.angularVelocity = Vector3.zero;
    }
}
