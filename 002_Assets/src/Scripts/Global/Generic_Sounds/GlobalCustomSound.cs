/*
 * Plays one-shot clips on temporary game objects that clean themselves up. PlayClipAtPoint builds
 * an object with an AudioSource and scales the requested volume by the named group's current
 * SoundGroup volume. It then attaches a GlobalCustomSound and a SoundGroup, and starts playback
 * through the SoundGroup so group priority and exclusivity apply. Each GlobalCustomSound is listed
 * in a static registry from Awake to OnDestroy, which StopAllSounds walks, and its own Update
 * destroys the object once the source stops.
 */
using System.Collections.Generic;

/// <summary>
/// Same as GlobalSound, but can create sounds with custom priority and maxDistance
/// </summary>
public class GlobalCustomSound : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Entries are removed in OnDestroy, so the list tracks only objects that still exist.
    /// </summary>
    static List<GlobalCustomSound> s_sounds = new List<GlobalCustomSound>();

    void Awake()
    {
        s_sounds.Add(this);
    }

    void OnDestroy()
    {
        s_sounds.Remove(this);
    }

    void Update()
    {
        // Play runs in the same call that adds this component, so the source is already playing by
        // the first Update. Any stop, whether the clip ended, StopAllSounds ran or the group was
        // stopped, destroys the object on the next frame.
        if (!GetComponent<UnityEngine.AudioSource>().isPlaying)
            UnityEngine.Object.Destroy(gameObject);
    }

    public static void Play2DClip(UnityEngine.AudioClip ac, UnityEngine.Vector3 point, float volume = 1f,
        string groupName = "global")
    {
        // A pan level of 0 becomes spatialBlend 0, so the clip plays fully 2D and the point and
        // distances do not affect its loudness.
        PlayClipAtPoint(ac, point, volume, 10f, 250f, 93f, 0f, groupName);
    }

    public static void PlayClipAtPoint(UnityEngine.AudioClip ac, UnityEngine.Vector3 point, float volume = 1f,
        float minDistance = 10f, float maxDistance = 250f, float spread = 93f, float panLevel = 1f,
        string groupName = "global")
    {
        PlayClipAtPoint(ac, point, UnityEngine.Quaternion.identity, volume, minDistance, maxDistance, spread,
            panLevel, groupName);
    }

    public static void PlayClipAtPoint(UnityEngine.AudioClip ac, UnityEngine.Vector3 point,
        UnityEngine.Quaternion rotation, float volume = 1f,
        float minDistance = 10f, float maxDistance = 250f, float spread = 93f, float panLevel = 1f,
        string groupName = "global")
    {
        if (!UnityEngine.Application.isPlaying)
            return;
        
        if (ac == null)
        {
            UnityEngine.Debug.LogWarning("Attempted to play a null audio clip.");
            return;
        }
        
        var gameObject = new UnityEngine.GameObject("TemporaryAudioSource(" + ac.name + ")");
        gameObject.transform.position = point;
        gameObject.transform.rotation = rotation;

        var groupVolume = SoundGroup.GetGroupVolume(groupName);
        
        var audioSource = gameObject.AddComponent<UnityEngine.AudioSource>();
        
        // This has to run before the assignments below, which override its volume, distances,
        // spread and blend. Only its priority, pitch, Doppler level and linear rolloff remain in
        // effect.
        ConfigureAudioSource(audioSource);
        
        audioSource.volume = volume * groupVolume;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        audioSource.clip = ac;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spread = spread;
        audioSource.spatialBlend = panLevel;
        gameObject.AddComponent<GlobalCustomSound>();

        var group = gameObject.AddComponent<SoundGroup>();
        group.groupName = groupName;
        group.checkForStopped = false;
        group.RegisterGroup();
        // Play sets exclusivity from the group's priority before it starts the source.
        group.Play();
    }
    
    /// <summary>
    /// Stops every sound currently played through this class.
    /// </summary>
    public static void StopAllSounds()
    {
        for (int i = 0; i < s_sounds.Count; i++)
        {
            if (s_sounds[i].GetComponent<UnityEngine.AudioSource>().isPlaying)
                s_sounds[i].GetComponent<UnityEngine.AudioSource>().Stop();
        }
    }

    private static void ConfigureAudioSource(UnityEngine.AudioSource source)
    {
        source.priority = 128;
        source.volume = 2f;
        source.pitch = 1f;
        source.dopplerLevel = 0f;
        source.spatialBlend = 1f;
        source.rolloffMode = UnityEngine.AudioRolloffMode.Linear;
        source.minDistance = 100f;
        source.maxDistance = 300f;
        source.spread = 93f;
    }
}
