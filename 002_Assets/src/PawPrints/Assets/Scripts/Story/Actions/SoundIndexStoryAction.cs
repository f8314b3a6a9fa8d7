/*
 * Plays one clip, chosen from an array by the current value of an integer story variable, and
 * completes immediately. With an AudioSource set, the clip plays there as a one-shot. Otherwise it
 * plays at this object's position through GlobalCustomSound.
 */
using UnityEngine;

public class SoundIndexStoryAction : SimpleStoryAction
{
    public AudioSource source;

    public IntStoryVariable indexVariable;

    public AudioClip[] clips;

    public float volume = 1f;

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        if (indexVariable == null)
        {
            Debug.LogWarning("SoundIndexStoryAction needs an index variable set.", this);
        }

        if (clips.Length == 0)
        {
            Debug.LogWarning("SoundIndexStoryAction has no clips set up.", this);
        }
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        if (indexVariable != null)
        {
            int idx = indexVariable.value;

            // A negative or too-large index, or a null clip, only logs a warning, and the action
            // still counts as done. For example, with three clips a value of 3 plays nothing.
            if (idx >= 0 && idx < clips.Length)
            {
                AudioClip clip = clips[idx];

                if (clip != null)
                {
                    if (source != null)
                    {
                        source.PlayOneShot(clip, volume);
                    }
                    else
                    {
                        GlobalCustomSound.PlayClipAtPoint(clip, transform.position, volume, 10f, 250f, 93f, 1f, "global");
                    }
                }
                else
                {
                    Debug.LogWarning("Clip at index " + idx + " is null.", this);
                }
            }
            else
            {
                Debug.LogWarning("Index out of range for array: " + idx, this);
            }
        }
        else
        {
            Debug.LogWarning("No index variable set!", this);
        }
    }

    /// <summary>
    /// Reports a setup problem when the base check fails, the index variable is missing or the clip
    /// array is empty.
    /// </summary>
    public override bool EvaluateErrors()
    {
        if (base.EvaluateErrors()) 
        {
            return true;
        }

        if (indexVariable == null)
        {
            return true;
        }

        if (clips.Length == 0)
        {
            return true;
        }

        return false;
    }
}
