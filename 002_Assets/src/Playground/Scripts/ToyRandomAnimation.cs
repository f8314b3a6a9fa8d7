/*
 * Plays a randomly chosen emote from emoteSelection on the Animator at random intervals. The first
 * emote comes after 0.1 to 4 seconds, and each later one after 2 to 4 seconds.
 */
using UnityEngine;

public class ToyRandomAnimation : MonoBehaviour
{
    Animator animator;
    public EmoteIDs[] emoteSelection;

	// Use this for initialization
	void Start ()
    {
        animator = GetComponent<Animator>();
        Invoke("NextAnimation", Random.Range(0.1f,4f));
	}

    void OnDisable()
    {
        CancelInvoke();

        if (animator != null)
        {
            if (animator.avatar != null && animator.avatar.isValid)
            {
                // Warnings are suppressed only while the emote trigger and loop flag are cleared
                // on disable.
                animator.logWarnings = false;

                animator.ResetTrigger("EmoteTrigger");
                animator.SetBool("EmoteLooping", false);

                animator.logWarnings = true;
            }
        }
    }

    void NextAnimation()
    {
        if (emoteSelection.Length > 0)
        {
            EmoteIDs emoteID = emoteSelection[Random.Range(0, emoteSelection.Length)];

            animator.SetTrigger("EmoteTrigger");
            animator.SetInteger("EmoteID", (int)emoteID);
            // Only the Dancing emote is marked as looping.
            animator.SetBool("EmoteLooping", emoteID == EmoteIDs.Dancing ? true : false);
        }

        // The next emote is scheduled even when the list is empty, so the timer keeps running.
        Invoke("NextAnimation", Random.Range(2f, 4f));
    }
}
