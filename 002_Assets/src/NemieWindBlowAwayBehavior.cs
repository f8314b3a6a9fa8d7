/*
 * Pushes a nemie with a fixed force each step while its physics is switched on, and switches
 * physics off again in Abort.
 */
using UnityEngine;

public class NemieWindBlowAwayBehavior : NemieBehaviour
{
    protected override bool RequireOtherNemie => false;
    protected override bool UsePhysics => true;

    public Vector3 windVector = Vector3.zero;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        this.Initialize(nemie, null, 5f);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        this.me.PhysicsActive = true;
    }

    protected override void UpdateBehaviour(float dt)
    {
        // The force is scaled by dt, so windVector acts as force per second of behaviour time.
        this.me.GetComponent<Rigidbody>().AddForce(this.windVector * dt);
    }

    public override void Abort()
    {
        this.me.PhysicsActive = false;

        base.Abort();
    }
}
