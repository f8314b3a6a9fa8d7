using UnityEngine;

public class UnitWaterEvents : MonoBehaviour
{
    public AudioClip[] waterSplashSounds;
    public GameObject waterSplashPrefab;

    private bool wasUnderWater;

    public float checkRadius = 0.7f;

    public float maximumIncomingVelocity = 15f;

    private Vector3 lastPosition = Vector3.zero;

    public float waterSplashVolume = 1f;
    
    void Start()
    {
        lastPosition = transform.position;
        wasUnderWater = MapUtility.IsUnderWater(lastPosition, checkRadius);

        // Only warns; null entries are skipped when a splash plays.
        for (int i=0; i<waterSplashSounds.Length; i++)
        {
            if (waterSplashSounds[i] == null)
            {
                Debug.LogWarning("A water splash sound is set to null at index " + i + "!", this);
            }
        }
    }

    void LateUpdate()
    {
        Vector3 changed = transform.position - lastPosition;
        // Velocity is the displacement over one frame. A teleport gives a large value, which the
        // later clamp limits to full volume.
        Vector3 velocity = changed / Time.deltaTime;
        lastPosition = transform.position;

        float waterLevel;
        if (MapUtility.IsUnderWater(lastPosition, checkRadius, out waterLevel))
        {
            // Is the character/unit newly entered the water?
            if (!wasUnderWater)
            {
                // Splashes only on the frame of entry. Staying underwater does nothing until the
                // unit leaves and re-enters.
                wasUnderWater = true;
                PlayWaterSplash(velocity, waterLevel);
            }
            // Player has previously been under water, and is still
        }
        else
        {
            // Not under water, did it just exit?
            if (wasUnderWater)
            {
                wasUnderWater = false;
            }
        }
    }

    void PlayWaterSplash(Vector3 velocity, float waterLevel)
    {
        // If using a RigidBody, the velocity is not controlled via transform, and is a better representate for magnitude.
        Vector3 velocityToUse;
        // A non-kinematic body is moved by physics, so its own velocity is used instead of the
        // frame displacement.
        if (GetComponent<Rigidbody>() != null && !GetComponent<Rigidbody>().isKinematic)
        {
            velocityToUse = GetComponent<Rigidbody>().velocity;
        }
        else
        {
            velocityToUse = velocity;
        }

        // Calculate the magnitude of the incoming velocity.
        float incomingVelocity = velocityToUse.magnitude;
        // Volume scales with speed. Example: 7.5 against the default 15 gives half volume, and 15
        // or more gives full volume.
        float velocityInterpolation = Mathf.Clamp01(incomingVelocity / maximumIncomingVelocity);

        // Play a random water splash sound
        if (waterSplashSounds != null && waterSplashSounds.Length > 0)
        {
            AudioClip sound = Utility.Random(waterSplashSounds);
            if (sound != null)
            {
                GlobalCustomSound.PlayClipAtPoint(sound, transform.position,
                    waterSplashVolume * velocityInterpolation, 10f, 250f, 93f, 1, "global");
            }
        }

        // Play a water splash effect.
        if (waterSplashPrefab != null)
        {
            Vector3 spawnPos = transform.position;
            // The splash spawns at the water surface height, not at the unit's height.
            spawnPos.y = waterLevel;
            Instantiate(waterSplashPrefab, spawnPos, waterSplashPrefab.transform.rotation);
        }
    }
}
