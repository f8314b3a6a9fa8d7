/*
 * Plays a random clip on the attached AudioSource after a random delay between minSoundDelay and
 * maxSoundDelay, then schedules the next one. Start runs only once, so after OnDisable cancels the
 * timer, re-enabling the component does not start it again.
 */
using UnityEngine;

public class ToyRandomSound : MonoBehaviour
{
    public AudioClip[] clips;
    public float minSoundDelay = 5f;
    public float maxSoundDelay = 15f;
    public float volume = 1;
    public float pitch = 1;

    // Use this for initialization
    void Start ()
    {
        Invoke("PlayClip", Random.Range(minSoundDelay, maxSoundDelay));
    }

    void OnDisable()
    {
        CancelInvoke("PlayClip");
    }

    void PlayClip()
    {
        if (clips.Length > 0)
        {
            if (GetComponent<AudioSource>() != null)
            {
                AudioClip chosenClip = clips[Random.Range(0, clips.Length)];

                if (chosenClip != null)
                {
                    GetComponent<AudioSource>().clip = chosenClip;
                    GetComponent<AudioSource>().volume = volume;
                    GetComponent<AudioSource>().pitch = pitch;
                    GetComponent<AudioSource>().loop = false;
                    GetComponent<AudioSource>().Play();
                }
            }
        }

        // The next clip is scheduled even when no clip played, so an empty list or a missing
        // source keeps polling.
        Invoke("PlayClip", Random.Range(minSoundDelay, maxSoundDelay));
    }
}
