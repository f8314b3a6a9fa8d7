/*
 * Gives a nemie a temporary speed change, with no partner and without physics. It can also switch
 * on the nemie's trail, set it to move toward the camera, and drop trail objects on the ground at
 * a fixed interval. Initialize adds speedMod and Abort removes it, with isActive pairing the two.
 * UpdateBehaviour counts time and calls SpawnTrailObject whenever the delay is reached.
 */
using UnityEngine;

public class NemieSpeedBehaviour : NemieBehaviour
{
    protected override bool RequireOtherNemie => false;
    protected override bool PassiveBehaviour => true;
    protected override bool UsePhysics => false;

    public float speedMod;
    public bool activateNemieTrail;

    public bool spawnTrailObject;
    public bool orientTrailObjectAlongGround;
    public float trailObjectSpawnDelay;
    public LayerMask trailObjectGroundMask;
    public float groundYOffset = 0.07f;
    public GameObject trailObjectPrefab;

    public bool moveToCamera;

    private bool isActive;
    private float trailObjectSpawnTimer = 0f;

    public override void Initialize(Nemie nemie, Nemie[] nemies)
    {
        if (!isActive)
        {
            Initialize(nemie, default(Nemie), this.activeTime);
        }
    }

    public override void Initialize(Nemie me, Nemie other, float activeTime)
    {
        base.Initialize(me, other, activeTime);

        // isActive ensures SpeedMod is added once per activation. With speedMod 2, two Initialize
        // calls still add only 2, and Abort removes exactly that.
        if (!isActive)
        {
            isActive = true;
            me.SpeedMod += this.speedMod;
        }
        if (activateNemieTrail)
        {
            me.NemieTrail(true);
        }
        if (moveToCamera)
        {
            me.isMoveToCamera = true;
        }
    }

    public override void Abort()
    {
        // The trail is switched off whether or not activateNemieTrail was set.
        me.NemieTrail(false);

        if (isActive)
        {
            me.SpeedMod -= this.speedMod;
            isActive = false;
        }
        if (moveToCamera)
        {
            me.isMoveToCamera = false;
        }

        base.Abort();
    }

    protected override void UpdateBehaviour(float dt)
    {
        if (!this.spawnTrailObject)
        {
            return;
        }

        this.trailObjectSpawnTimer += dt;
        
        // Subtracting the delay, rather than zeroing the timer, keeps the leftover time so spawns
        // hold a steady average rate. At most one object spawns per frame.
        if (this.trailObjectSpawnTimer >= this.trailObjectSpawnDelay)
        {
            this.trailObjectSpawnTimer -= this.trailObjectSpawnDelay;
            SpawnTrailObject();
        }
    }

    private void SpawnTrailObject()
    {
        if (this.trailObjectPrefab == null)
        {
            return;
        }

        var spawnedObject = GameObject.Instantiate(this.trailObjectPrefab, me.transform.position, this.trailObjectPrefab.transform.rotation);

        RaycastHit rayInfo;
        // The ray starts 0.3 above the nemie and is 2 long, so it finds ground up to 1.7 below.
        // Objects that miss keep the nemie's position and the prefab's rotation, and they are not
        // added to the area.
        if (this.orientTrailObjectAlongGround && Physics.Raycast(me.transform.position + Vector3.up * 0.3f, Vector3.down, out rayInfo, 2f, (int)this.trailObjectGroundMask))
        {
            spawnedObject.transform.position = rayInfo.point + Vector3.up * this.groundYOffset;

            // Forward is flattened, then crossed twice with the ground normal to give a forward
            // that lies in the slope's plane. The object sits on the surface, pointing along the
            // nemie's heading.
            var flatForward = me.transform.forward;
            flatForward.y = 0f;
            flatForward = flatForward.normalized;

            var hitDirection = rayInfo.normal;
            Vector3 right = Vector3.Cross(flatForward, hitDirection);
            Vector3 forward = Vector3.Cross(hitDirection, right);

            spawnedObject.transform.rotation = Quaternion.LookRotation(forward);

            var stor = me.ParentArea;
            if (stor != null)
            {
                stor.AddSpawnedObject(spawnedObject);
            }
        }
    }


}
