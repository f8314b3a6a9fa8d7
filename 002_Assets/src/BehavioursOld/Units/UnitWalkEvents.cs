/*
 * Turns footstep and landing animation events into effects and sounds that depend on the ground
 * under the unit. The ground type comes from groundTracker, and defaultGround is used when it is
 * unknown. Settings for that ground are looked up first in the local walkEvents array and then in
 * walkEventsDB. Each foot named by an event spawns the step effect at that foot's transform and
 * plays a random clip on walkAudio with a slightly varied pitch.
 */
using UnityEngine;

public class UnitWalkEvents : MonoBehaviour
{
    [System.Serializable]
    public class WalkEvents
    {
        public GroundTypes groundType;
        public GameObject stepEffect;
        public GameObject landEffect;
        public AudioClip[] leftFootSounds;
        public AudioClip[] rightFootSounds;
        public AudioClip[] landingSounds;

        public AudioClip GetStepSound(bool left)
        {
            if (left)
                return GetRandomSound(leftFootSounds);
            return GetRandomSound(rightFootSounds);
        }
        public AudioClip GetLandingSound()
        {
            return GetRandomSound(landingSounds);
        }
        private AudioClip GetRandomSound(AudioClip[] sounds)
        {
            // Returns null for a missing or empty array, which the callers treat as no sound.
            return (sounds != null && sounds.Length > 0) ? sounds[Random.Range(0, sounds.Length)] : null;
        }
    }



    public AudioSource walkAudio;

    public GroundTracker groundTracker;
    public GroundTypes defaultGround;
    public Transform[] feetTransforms;

    public WalkEventsDB walkEventsDB;
    public WalkEvents[] walkEvents;

    [Range(0.0f, 1.0f)]
    public float audioVolume = 1f;

    private GroundTypes WalkGroundType
    {
        get
        {
            return (groundTracker != null) ? groundTracker.GroundType : GroundTypes.Unknown;
        }
    }

    void Start()
    {
        if (walkAudio == null)
        {
            walkAudio = GetComponentInChildren<AudioSource>();
        }
    }

    private WalkEvents GetWalkEvents(GroundTypes groundType)
    {
        // The first local entry for a ground type wins over the database. A null result means no
        // events are set for that ground, and the handlers then do nothing.
        for (int i=0; i<walkEvents.Length; i++)
        {
            if (walkEvents[i].groundType == groundType)
            {
                return walkEvents[i];
            }
        }
        if (walkEventsDB != null)
        {
            return walkEventsDB.GetWalkEvents(groundType);
        }

        return null;
    }

    private void PlayLandingSound(float volume, bool playEffect)
    {
        GroundTypes groundType = WalkGroundType;
        if (groundType == GroundTypes.Unknown)
        {
            groundType = defaultGround;
        }
        WalkEvents currentGround = GetWalkEvents(groundType);
        if (currentGround == null)
        {
            return;
        }

        // Play land animation effect
        if (currentGround.landEffect != null && playEffect)
        {
            Instantiate(currentGround.landEffect, transform.position, Quaternion.identity);
        }

        // Play foot sound
        AudioClip landSound = currentGround.GetLandingSound();
        if (landSound != null)
        {
            walkAudio.pitch = Random.Range(0.95f, 1.05f);
            // Landing volume is audioVolume times the volume passed in; soft landings pass 0.5 and
            // spawn no effect.
            walkAudio.PlayOneShot(landSound, audioVolume * volume);
        }
    }

    void OnWalkStep(AnimationEvent ev)
    {
        int footFlags = ev.intParameter;
        // Values below 10 name a single foot index, and only their low two bits count. Values of
        // 10 and up are a foot bitmask offset by 10. Example: 1 becomes bit 2, which is foot 1; 13
        // becomes 3, which is feet 0 and 1; 10 becomes 0 and is rejected below.
        if (footFlags < 10)
        {
            footFlags = 1 << (footFlags & 3);
        }
        else
        {
            footFlags -= 10;
        }

        if (footFlags == 0)
        {
            Debug.LogWarning("Received OnWalkStep event without any foot data!");
            return;
        }

        GroundTypes groundType = WalkGroundType;
        if (groundType == GroundTypes.Unknown)
        {
            groundType = defaultGround;
        }
        WalkEvents currentGround = GetWalkEvents(groundType);
        if (currentGround == null)
        {
            return;
        }

        // Play step effect
        for (int i = 0; i < feetTransforms.Length; ++i)
        {
            // Only flagged feet that have a transform are handled, and bits past
            // feetTransforms.Length are ignored. Odd indices use the left-foot clips.
            if ((footFlags & (1 << i)) != 0)
            {
                Transform t = feetTransforms[i];

                // Play step animation effect
                if (currentGround.stepEffect != null)
                {
                    Instantiate(currentGround.stepEffect, t.position, Quaternion.identity);
                }

                // Play foot sound
                AudioClip stepSound = currentGround.GetStepSound(i % 2 == 1);
                if (stepSound != null)
                {
                    walkAudio.pitch = Random.Range(0.95f, 1.05f);
                    walkAudio.PlayOneShot(stepSound, audioVolume);
                }
            }
        }
    }

    void OnSoftLand(AnimationEvent ev)
    {
        PlayLandingSound(0.5f, false);
    }
    void OnLand(AnimationEvent ev)
    {
        // OnLand also starts the sliding smoke and the looping slide sound when the player's
        // animation controller asks for them.
        PlaySlideParticles();
        PlayLandingSound(1.0f, true);
        return;
    }

    private void PlaySlideParticles()
    {
        // The FarmPlayer is searched for under this object's parent. The slide sound plays looped
        // on this object's own AudioSource, which need not be walkAudio.
        Transform unit = this.gameObject.transform.parent;
        if (unit != null)
        {
            FarmPlayer player = unit.gameObject.GetComponentInChildren<FarmPlayer>();
            if (player != null && player.animationController != null
                    && player.animationController.slidingSmoke == true)
            {
                if (player.SlidingParticles != null)
                {
                    player.SlidingParticles.Play(true);
                }
                if (this.gameObject.GetComponent<AudioSource>() != null && player.SlidingSound != null)
                {
                    this.gameObject.GetComponent<AudioSource>().clip = player.SlidingSound;
                    this.gameObject.GetComponent<AudioSource>().loop = true;
                    this.gameObject.GetComponent<AudioSource>().Play();
                }
            }
        }
    }
}
