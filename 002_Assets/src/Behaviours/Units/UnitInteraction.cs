/*
 * Plays a unit's reaction when it is interacted with. OnInteraction picks one of the events given
 * to SetInteractionEvents and locks further interaction for that event's busy time. The event then
 * fires its animator trigger or emote and plays one of its sounds after that sound's start offset.
 * Sound IDs are turned into clips through the sounds list, which Awake can fill by loading
 * per-unit clips from Resources. The animator and emote controller are found in children at Awake,
 * and Update looks for them again while no animator is known and the child count changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitInteraction : MonoBehaviour {
    /// <summary>
    /// Standard IDs are numbered from 0 and the custom IDs start at 50, and FindClips uses that
    /// split to warn only when a standard clip is missing.
    /// </summary>
    public enum SoundIDs {
        Hi,
        Bye,
        Cool,
        Fun,
        Good,
        Haha,
        How_Are_You,
        I_Did_It,
        I_Like_You,
        Yes,
        No,
        Please,
        Thank_You,
        Good_Morning,
        Good_Night,
        Hungry,
        Yummy,
        Custom1 = 50,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        Custom6,
        Custom7,
        Custom8,
        Custom9,
        Custom10
    }

    [System.Serializable]
    public class Sound
    {
        public SoundIDs soundID;
        public AudioClip clip;
    }

    [System.Serializable]
    public class InteractSound
    {
        public SoundIDs soundID;
        public float startOffset;
    }
    [System.Serializable]
    public class InteractEvent
    {
        public InteractSound[] audioClips;
        public string animTriggerName = string.Empty;
        public EmoteIDs animEmote = EmoteIDs.Undefined;
        public float busyTime = 1.5f;
    }

    public string unitType = "rallanor";

    public bool autoFind = true;
    public List<Sound> sounds;

    private InteractEvent[] interactEvents;

    private bool isInteractionAllowed = true;

    private Animator animator;
    private PlayerAnimationControl playerAnim;

    /// <summary>
    /// Index of the previous random pick, or -1 when nothing has been picked since the events were
    /// last set.
    /// </summary>
    private int lastPlayedEvent = -1;

    private int lastChildCount = -1;

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
        playerAnim = GetComponentInChildren<PlayerAnimationControl>();

        lastChildCount = transform.childCount;

        if (autoFind)
        {
            FindClips();
        }
    }

    void Update()
    {
        // Do try to keep track of dressed up units.
        if (animator == null && lastChildCount != transform.childCount)
        {
            // The lookup runs only while no animator is known and the child count has changed, so
            // a search is not repeated every frame; once an animator is found this block no longer
            // runs.
            lastChildCount = transform.childCount;
            animator = GetComponentInChildren<Animator>();
            playerAnim = GetComponentInChildren<PlayerAnimationControl>();
        }
    }

    private void FindClips()
    {
        // Walks every SoundIDs value, standard and custom, and appends a Sound for each clip that
        // loads. Entries already in the list stay first, so FindSound returns an inspector entry
        // before a loaded one with the same ID.
        System.Array array = System.Enum.GetValues(typeof(SoundIDs));
        foreach (var soundID in array)
        {
            SoundIDs id = (SoundIDs)soundID;
            AudioClip clip = FindAudioClip(id);
            if (clip != null)
            {
                Sound s = new Sound();
                s.soundID = id;
                s.clip = clip;
                sounds.Add(s);
            }
            else if ((int)id < 50)
            {
                // Missing standard audio clip
                Debug.LogWarning("Unable to find audio [" + id + "] for character [" + unitType + "].");
            }
        }
    }

    private AudioClip FindAudioClip(SoundIDs soundID)
    {
        // Example: unitType "rallanor" and Good_Morning give
        // Sounds/MC/rallanor/mc_rallanor_good_morning. Resources.Load returns null when nothing is
        // there, so FindClips skips that ID.
        string name = soundID.ToString().ToLower();
        string fileName = string.Format("mc_{0}_{1}", unitType, name);

        return Resources.Load("Sounds/MC/" + unitType + "/" + fileName, typeof(AudioClip)) as AudioClip;
    }

    private void ResetInteraction()
    {
        isInteractionAllowed = true;
    }

    public void OnInteraction()
    {
        if (!isInteractionAllowed)
        {
            return;
        }

        if (interactEvents != null && interactEvents.Length > 0)
        {
            // A single event is always replayed, and lastPlayedEvent is left unchanged.
            if (interactEvents.Length == 1)
            {
                PerformEvent(interactEvents[0]);
            } else if (lastPlayedEvent != -1)
            {
                // Spawn a random event excluding the last played
                int r = Random.Range(0, interactEvents.Length-1);
                // Random.Range over ints excludes its maximum, so r has one fewer slot than there
                // are events, and picks at or past the last one shift up by one. Example: four
                // events with a last pick of 2 give r in 0..2, where 2 becomes 3, so the choice is
                // among 0, 1 and 3.
                if (r >= lastPlayedEvent)
                    r++;
                PerformEvent(interactEvents[r]);
                lastPlayedEvent = r;
            } else
            {
                int r = Random.Range(0, interactEvents.Length);
                PerformEvent(interactEvents[r]);
                lastPlayedEvent = r;
            }
        }
    }

    private void PerformEvent(InteractEvent ev)
    {
        // The lock is set before anything plays. Invoke calls ResetInteraction by name after
        // busyTime seconds, so renaming that method would leave interaction locked.
        isInteractionAllowed = false;
        Invoke("ResetInteraction", ev.busyTime);

        if (animator != null && !string.IsNullOrEmpty(ev.animTriggerName))
        {
            animator.SetTrigger(ev.animTriggerName);
        }
        if (playerAnim != null && ev.animEmote != EmoteIDs.Undefined)
        {
            playerAnim.PerformEmote(ev.animEmote);
        }
        if (ev.audioClips != null && ev.audioClips.Length > 0)
        {
            if (ev.audioClips.Length == 1)
            {
                PlaySound(ev.audioClips[0]);
            }
            else
            {
                int r = Random.Range(0, ev.audioClips.Length);
                PlaySound(ev.audioClips[r]);
            }
        }
    }

    public void SetInteractionEvents(InteractEvent[] events)
    {
        interactEvents = events;
        lastPlayedEvent = -1;
    }

    /// <summary>
    /// Linear search that returns the clip of the first entry with a matching ID, or null when none
    /// matches.
    /// </summary>
    public AudioClip FindSound(SoundIDs soundID)
    {
        foreach (var sound in sounds)
        {
            if (sound.soundID == soundID)
                return sound.clip;
        }
        return null;
    }

    public void PlaySound(InteractSound sound)
    {
        PlaySound(sound.soundID, sound.startOffset);
    }

    public void PlaySound(SoundIDs soundID)
    {
        PlaySound(soundID, 0f);
    }
    public void PlaySound(SoundIDs soundID, float delay)
    {
        AudioClip clip = FindSound(soundID);
        if (clip != null)
        {
            StartCoroutine(PlaySoundRoutine(clip, delay));
        }
        else
        {
            Debug.LogWarning("Unable to find audio clip with ID: " + soundID, this);
        }
    }

    private System.Collections.IEnumerator PlaySoundRoutine(AudioClip clip, float delay)
    {
        // Unity stops coroutines when this object is deactivated or destroyed, so a sound still
        // waiting on its delay is then dropped.
        yield return new WaitForSeconds(delay);
     
        GlobalCustomSound.PlayClipAtPoint(clip, transform.position,
            1f, 10f, 250f, 93f, 1f, "global");
    }
}
