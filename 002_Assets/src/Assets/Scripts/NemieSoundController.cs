/*
 * Plays a character's sounds through the AudioSource and SoundGroup on the same object. Tap and
 * spawn play one-shot clips. Dragging and idling share a looping clip whose volume is kept in
 * currentLoopSoundVolume: dragging jumps it to the maximum, and idling fades it toward the minimum
 * and stops it there. Snap and scan sounds play through GlobalCustomSound at the object's
 * position, and snapping also zeroes the stored loop volume.
 */
using UnityEngine;

public class NemieSoundController : MonoBehaviour {

    public AudioClip nemieLoopSound;

    public AudioClip nemieTapSound;

    public AudioClip nemieCompleteSound;

    public AudioClip nemieNFCScannedSound;

    public AudioClip nemieSpawnSound;

    public float tapSoundVolume = 1f;

    public float soundChangeSpeed = 2f;

    public float minLoopSoundVolume;

    public float maxLoopSoundVolume = 1f;

    /// <summary>
    /// The loop's volume, kept across calls so that a fade continues where it stopped.
    /// </summary>
    private float currentLoopSoundVolume;

    private SoundGroup soundGroup;

    private void Awake() {
        soundGroup = GetComponent<SoundGroup>();
    }

    public void OnTapped() {
        if (nemieTapSound != null) {
            GetComponent<AudioSource>().clip = nemieTapSound;
            soundGroup.Volume = tapSoundVolume;
            GetComponent<AudioSource>().loop = false;
            GetComponent<AudioSource>().Play();
        }
    }

    public void OnDragged() {
        // If another clip, such as tap or spawn, is still playing, the loop waits for it to end
        // before taking over the source.
        if (GetComponent<AudioSource>().clip == nemieLoopSound) {
            if (!GetComponent<AudioSource>().isPlaying) {
                GetComponent<AudioSource>().Play();
            }
            if (currentLoopSoundVolume < maxLoopSoundVolume) {
                currentLoopSoundVolume = maxLoopSoundVolume;
                soundGroup.Volume = currentLoopSoundVolume;
            }
        } else if (!GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().clip = nemieLoopSound;
            GetComponent<AudioSource>().loop = true;
            // The loop restarts at the stored volume, which may be low after a fade or zero after
            // a snap, until the next drag call raises it.
            soundGroup.Volume = currentLoopSoundVolume;
            GetComponent<AudioSource>().Play();
        }
    }

    public void PlaySpawnSound() {
        if (currentLoopSoundVolume < maxLoopSoundVolume) {
            currentLoopSoundVolume = maxLoopSoundVolume;
            soundGroup.Volume = currentLoopSoundVolume;
        }
        GetComponent<AudioSource>().clip = nemieSpawnSound;
        GetComponent<AudioSource>().loop = false;
        soundGroup.Volume = currentLoopSoundVolume;
        GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Each call fades by one frame's worth of time, so the fade runs at soundChangeSpeed per
    /// second only when this is called every frame.
    /// </summary>
    public void OnIdle() {
        if (GetComponent<AudioSource>().clip == nemieLoopSound) {
            if (currentLoopSoundVolume > minLoopSoundVolume) {
                // Example: speed 2, maximum 1 and minimum 0 at 60 fps lowers the volume by about
                // 0.033 per call, reaching silence in half a second.
                currentLoopSoundVolume -= soundChangeSpeed * Time.deltaTime;
                currentLoopSoundVolume = Mathf.Clamp(currentLoopSoundVolume, minLoopSoundVolume, maxLoopSoundVolume);
                soundGroup.Volume = currentLoopSoundVolume;
                // Exact equality works here because Clamp returns the minimum itself once the
                // value drops below it.
                if (currentLoopSoundVolume == minLoopSoundVolume) {
                    GetComponent<AudioSource>().Stop();
                }
            }
        } else if (!GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().clip = nemieLoopSound;
            GetComponent<AudioSource>().loop = true;
            soundGroup.Volume = currentLoopSoundVolume;
            GetComponent<AudioSource>().Play();
        }
    }

    public void OnNemieSnapped() {
        if (nemieCompleteSound != null) {
            // Zeroing the stored volume makes the next loop start silent instead of resuming at
            // drag volume.
            currentLoopSoundVolume = 0f;
            GlobalCustomSound.PlayClipAtPoint(nemieCompleteSound, transform.position, tapSoundVolume, 10f, 250f, 93f, 1f, "global");
        }
    }

    public void OnNFCScanned() {
        if (nemieNFCScannedSound != null) {
            GlobalCustomSound.PlayClipAtPoint(nemieNFCScannedSound, transform.position, tapSoundVolume, 10f, 250f, 93f, 1f, "global");
        }
    }
}
