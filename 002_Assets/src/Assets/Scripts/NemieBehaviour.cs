/*
 * Makes one nemie hover above another, bobbing between two offsets from the other nemie while
 * turning to face the farm camera. Initialize turns off collision between the pair, can move the
 * sphere collider's center, and sets the animator trigger and bool. Abort undoes each of these
 * before calling the base class. UpdateBehaviour then moves the rigidbody each step through
 * SmoothDamp and RotateTowards, so the motion eases in rather than snapping.
 */
using System;
using UnityEngine;

public class NemieSitBehaviour : NemieBehaviour
{
    private const float SmoothTime = 0.3f;

    public bool modifyCollision;
    public string animTriggerParam;
    public string animBoolParam;

    private Animator animator;
    private SphereCollider sphereCollider;

    public Vector3 sitMinOffset = new Vector3(0f, 1f, 0f);
    public Vector3 sitMaxOffset = new Vector3(0f, 2f, 0f);

    public float sitTimePeriod = 1f;

    public Vector3 collisionSphereCenter = Vector3.zero;
    private Vector3 defaultColliderCenter = Vector3.zero;

    private Transform mainCamTransform;

    private float timer = 0f;
    private Vector3 smoothVel = Vector3.zero;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        // The partner comes from the candidate array through the Random extension, and the
        // inspector's activeTime is used as the duration.
        var nemieOther = nemies.Random();
        Initialize(nemie, nemieOther, this.activeTime);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        // Collision is ignored in both directions so that neither collider pushes the other while
        // one sits on top. Abort restores both directions with CollideWith.
        me.IgnoreCollision(other);
        other.IgnoreCollision(me);

        this.animator =  me.GetComponentInChildren<Animator>();
        this.sphereCollider = me.GetComponent<SphereCollider>();
        this.mainCamTransform = GlobalFarmManagers.instance.farmCamera.camera.transform;

        this.smoothVel = Vector3.zero;
        this.timer = 0f;

        // The old center is saved only when it is replaced, and Abort restores it under the same
        // modifyCollision check.
        if (this.sphereCollider != null && this.modifyCollision)
        {
            this.defaultColliderCenter = this.sphereCollider.center;
            this.sphereCollider.center = this.collisionSphereCenter;
        }

        if (this.animator != null)
        {
            if (!string.IsNullOrEmpty(this.animTriggerParam))
            {
                this.animator.SetTrigger(this.animTriggerParam);
            }
            if (!string.IsNullOrEmpty(this.animBoolParam))
            {
                this.animator.SetBool(this.animBoolParam, true);
            }
        }
    }

    public override void Abort()
    {
        me.CollideWith(other);
        other.CollideWith(me);

        if (this.sphereCollider != null)
        {
            if (this.modifyCollision)
            {
                this.sphereCollider.center = this.defaultColliderCenter;
            }
            this.sphereCollider = null;
        }
        if (this.animator != null && !string.IsNullOrEmpty(this.animBoolParam))
        {
            this.animator.SetBool(animBoolParam, false);
        }
        
        base.Abort();
    }

    protected override void UpdateBehaviour(float dt)
    {
        this.timer += dt;
        // Wraps the timer into one period. A loop also handles a dt longer than several periods:
        // with a period of 1, a timer of 2.3 becomes 0.3.
        while (this.timer > this.sitTimePeriod)
        {
            this.timer -= this.sitTimePeriod;
        }

        // timer [0; sitTimePeriod] => t [0; 1; 0]
        var t = this.timer / this.sitTimePeriod;
        // Triangle wave: with a period of 1, a timer of 0.25 gives t 0.5, a timer of 0.5 gives the
        // peak of 1, and a timer of 0.75 gives 1 - 0.25*2 = 0.5.
        if (t < 0.5f)
        {
            t = t * 2f;
        }
        else // (t >= 0.5f)
        {
            t = 1f - (t - 0.5f) * 2f;
        }

        // At t 0 the target is the other nemie's position plus sitMinOffset (1 unit up by
        // default). At t 1 the offset is sitMaxOffset (2 units up).
        Vector3 targetPos = this.other.transform.position + Vector3.Lerp(this.sitMinOffset, this.sitMaxOffset, t);
        Quaternion targetRotation = Quaternion.LookRotation(mainCamTransform.position - me.transform.position);

        // SmoothDamp carries smoothVel from frame to frame, which is why Initialize resets it.
        // SmoothTime of 0.3 s sets how far the sitter lags behind the target.
        this.rigidbody.MovePosition(Vector3.SmoothDamp(this.rigidbody.position, targetPos, ref this.smoothVel, SmoothTime));
        this.rigidbody.MoveRotation(Quaternion.RotateTowards(this.transform.rotation, targetRotation, me.settings.rotationSpeed * Time.deltaTime));
        // Angular velocity is cleared so that leftover physics spin does not fight MoveRotation.
        this.rigidbody.angularVelocity = Vector3.zero;
    }
}
