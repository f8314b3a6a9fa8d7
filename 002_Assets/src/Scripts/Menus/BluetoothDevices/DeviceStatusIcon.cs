/*
 * Animates one device status icon along a fixed timeline. It slides from its spawn position to its
 * target, holds there, slides back, and is destroyed once its age reaches lifeTime. Remove cuts
 * the hold short, and on destruction the icon frees its slot in its owner.
 */
using CalmBlue;
using UnityEngine;

public class DeviceStatusIcon : MonoBehaviour
{
    public float lifeTime = 5.0f;
    public float spawnTime = 1.0f;
    public float despawnTime = 1.0f;

    public AnimationCurve inCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    private DeviceEvents owner;
    private BLEDeviceType deviceType;
    private float age;

    private Vector3 startPos = Vector3.zero;
    private Vector3 desiredPos = Vector3.zero;

    public BLEDeviceType DeviceType {
        get { return deviceType; }
    }

    void OnDestroy()
    {
        if(owner != null)
        {
            owner.RemoveIcon(this);
            owner = null;
        }
    }

	void Update () {
        age += Time.unscaledDeltaTime;

        // With the default values the icon slides in during 0–1 s, holds until 4 s, slides back
        // until 5 s and is destroyed at 5 s.
        if (age < spawnTime) {
            float moveTime = age / spawnTime;
            moveTime = Mathf.Clamp01(inCurve.Evaluate(moveTime));
            transform.localPosition = Vector3.Lerp(startPos, desiredPos, moveTime);
        }
        else if(age >= lifeTime) {
            Destroy(gameObject);
        }
        else if(age >= (lifeTime - despawnTime)) {
            float moveTime = (age - (lifeTime - despawnTime)) / despawnTime;
            moveTime = Mathf.Clamp01(inCurve.Evaluate(1f - moveTime));
            transform.localPosition = Vector3.Lerp(startPos, desiredPos, moveTime);
        }
        else {
            transform.localPosition = desiredPos;
        }
	}

    public void Init(DeviceEvents owner, BLEDeviceType deviceType, Vector3 desiredPos) {
        this.owner = owner;
        this.deviceType = deviceType;
        startPos = transform.localPosition;
        this.desiredPos = desiredPos;
    }

    public void Remove() {
        // Jumps to the matching point of the slide-out so the icon reverses from where it is. With
        // the default values, age 0.25 becomes 4.75, whose slide-out evaluates the curve at 0.25,
        // just as spawning did.
        if(age < spawnTime) {
            float movementTime = age / spawnTime;
            age = lifeTime - movementTime * despawnTime;
        } else if (age < lifeTime - despawnTime) {
            age = lifeTime - despawnTime;
        }
    }
}
