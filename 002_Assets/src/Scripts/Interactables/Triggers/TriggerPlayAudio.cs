/*
 * Plays the clip through this object's AudioSource and reports not done while it plays. With no
 * source, it plays through GlobalCustomSound and counts as done at once. With a source, a clip
 * that is not yet loaded is not played.
 */
using UnityEngine;

public class TriggerPlayAudio : BaseTrigger
{
    public AudioClip audioClip;
    [Range(0f, 1f)] public float volume = 1f;

    AudioSource source;


    protected override void OnTriggered()
    {
        if (audioClip != null)
        {
            source = GetComponent<AudioSource>();

            if (source != null)
            {
                if (audioClip.loadState == AudioDataLoadState.Loaded)
                {
                    source.clip = audioClip;
                    source.volume = volume;

                    source.Play();
                }
            }
            else
            {
                GlobalCustomSound.Play2DClip(audioClip, Vector3.zero, volume);
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return source == null || !source.isPlaying;
    }
}
