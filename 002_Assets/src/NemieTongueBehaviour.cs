/*
 * Adds a tongue that stretches in and out while the inherited dance runs. StartDancing shows it at
 * zero length, UpdateBehaviour sets its z scale from the pull curve, and StopDancing hides it.
 */
using UnityEngine;

public class NemieTongueBehaviour : NemieDanceBehaviour
{
    public Transform tongueTransform;
    public AnimationCurve pullCurve;

    public float tongueMaxLength = 7f;
    public int tonguePullCount = 2;

    private bool isPullingTongue;

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        this.isPullingTongue = false;
    }

    protected override void StartDancing()
    {
        base.StartDancing();

        this.isPullingTongue = true;
        this.tongueTransform.gameObject.SetActive(true);
        this.tongueTransform.localScale = new Vector3(1f, 1f, 0f);
    }

    protected override void StopDancing()
    {
        this.tongueTransform.gameObject.SetActive(false);
        this.isPullingTongue = false;

        base.StopDancing();
    }

    protected override void UpdateBehaviour(float dt)
    {
        base.UpdateBehaviour(dt);

        if (this.isPullingTongue)
        {
            // DanceT is multiplied by tonguePullCount, so the default of 2 samples the curve twice
            // as fast. The curve's wrap mode decides its value past the last key. A curve value of
            // 1 gives a length of 7.
            float t = DanceT * this.tonguePullCount;
            float scaleMod = this.pullCurve.Evaluate(t);

            this.tongueTransform.localScale = new Vector3(1f, 1f, scaleMod * tongueMaxLength);
        }
    }
}
