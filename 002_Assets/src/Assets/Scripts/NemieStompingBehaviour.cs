/*
 * Makes a nemie grow, stomp in place with camera shake, then shrink back, over scaleUpTime +
 * stompingTime + scaleDownTime. It needs no partner, is not aborted by collision, and sets the
 * nemie's PhysicsActive to false. Initialize stores the starting scale and rotation, sets the
 * animator bool and overwrites the camera's shake settings after saving them. Abort writes the
 * saved settings back and clears the bool. UpdateBehaviour changes scale and facing only in the
 * first and last phases.
 */
using UnityEngine;

public class NemieStompingBehaviour : NemieBehaviour
{
    protected override bool RequireOtherNemie => false;
    protected override bool UsePhysics => false;
    public override bool AbortedByCollision => false;
    public override bool IsOnGround => true;

    public Animator nemieAnimator = null;
    public string animationID = "stomping";

    public Vector3 targetScale = Vector3.one;
    public float scaleUpTime = 1.5f;
    public float stompingTime = 4f;
    public float scaleDownTime = 1.5f;

    private FarmCamera farmCamera = null;
    public bool shakeInterpolate = false;

    public Vector2 shakeFrequency = Vector2.one;
    public float shakeIntensity = 1;

    // Original shake values
    private bool originalShake = false;
    private Vector2 originalShakeFrequency = Vector2.zero;
    private float originalShakeIntensity = 0;
    private bool originalshakeInterpolate = false;

    private Quaternion startRotation = Quaternion.identity;

    private Vector3 originalScale = Vector3.one;

    private float elapsedTime = 0;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        // With the default values, the duration is 1.5 + 4 + 1.5 = 7 seconds, one span for each
        // phase.
        Initialize(nemie, null, scaleUpTime + stompingTime + scaleDownTime);
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        this.me.PhysicsActive = false;

        // Scale and rotation at the start are the endpoints the last phase lerps back to.
        this.originalScale = me.transform.localScale;
        this.startRotation = me.transform.rotation;

        this.elapsedTime = 0f;

        this.farmCamera = GlobalFarmManagers.instance.farmCamera;

        this.nemieAnimator.SetBool(animationID, true);

        SetCameraShake();
    }

    protected override void UpdateBehaviour(float dt)
    {   
        float scaleDownStart = (scaleUpTime + stompingTime);
        elapsedTime += Time.deltaTime;
 

        // First phase: t rises from 0 to 1 over scaleUpTime. At 0.75 s of 1.5, t is 0.5 and the
        // scale is halfway to the target.
        if (elapsedTime < scaleUpTime)
        {
            //Scale up the nemie
            float t = elapsedTime / scaleUpTime;
            t = Mathf.Clamp01(t);
            
            // targetScale is multiplied per axis, so it acts as a factor on the original scale: an
            // original of (2,2,2) and a target of (1.5,1.5,1.5) give (3,3,3).
            var newScale = new Vector3(this.originalScale.x * this.targetScale.x, this.originalScale.y * this.targetScale.y, this.originalScale.z * this.targetScale.z);
            var lerpScale = Vector3.Lerp(originalScale, newScale, t);
            me.transform.localScale = lerpScale;

            //Rotate towards camera
            var lookRotation = farmCamera.transform.position - this.transform.position;
            // The y component is zeroed so the nemie only turns about the vertical axis toward the
            // camera.
            lookRotation.y = 0f;
            var quaternionLook = Quaternion.LookRotation(lookRotation);
            this.transform.rotation = Quaternion.Lerp(this.startRotation, quaternionLook, t);
        }
        else if (elapsedTime > scaleDownStart)
        {
            //Scale down the nemie
            float d = elapsedTime - scaleDownStart;
            float t = d / scaleDownTime;

            var newScale = new Vector3(this.originalScale.x * this.targetScale.x, this.originalScale.y * this.targetScale.y, this.originalScale.z * this.targetScale.z);
            var lerpScale = Vector3.Lerp(newScale, originalScale, t);
            me.transform.localScale = lerpScale;

            //Rotate towards original rot
            var lookRotation = farmCamera.transform.position - this.transform.position;
            lookRotation.y = 0f;
            var quaternionLook = Quaternion.LookRotation(lookRotation);
            // As t rises, facing lerps from the camera direction back to the rotation stored in
            // Initialize.
            this.transform.rotation = Quaternion.Lerp(quaternionLook, this.startRotation, t);
        }
    }

    public override void Abort()
    {
        ResetCameraShake();
        this.nemieAnimator.SetBool(animationID, false);

        base.Abort();
    }

    private void SetCameraShake()
    {
        var fCam = this.farmCamera;
        var confs = fCam.CurrentCameraSettings;

        // The current settings are saved before being overwritten. If ResetCameraShake runs before
        // this, it writes the field initializers instead: shake off, with zero frequency and
        // intensity.
        originalShake = confs.ShakeEnabled;
        originalShakeFrequency = confs.ShakeFrequency;
        originalShakeIntensity = confs.ShakeIntensity;
        originalshakeInterpolate = confs.ShakeInterpolate;

        confs.ShakeEnabled = true;
        confs.ShakeFrequency = this.shakeFrequency;
        confs.ShakeIntensity = this.shakeIntensity;
        confs.ShakeInterpolate = this.shakeInterpolate;
    }
    private void ResetCameraShake()
    {
        var fCam = this.farmCamera;
        var confs = fCam.CurrentCameraSettings;

        confs.ShakeEnabled = originalShake;
        confs.ShakeFrequency = originalShakeFrequency;
        confs.ShakeIntensity = originalShakeIntensity;
        confs.ShakeInterpolate = originalshakeInterpolate;
    }
}
