/*
 * Reacts to a collision with a Nemie by playing one random clip from the sound list at this
 * object's position and triggering one random emote on the PlayerAnimationControl of the same
 * object. A null clip or an Undefined emote drawn from the lists gives no sound or no emote for
 * that collision.
 */
using UnityEngine;
using UnityEngine.Events;

public class PlayerSounds : MonoBehaviour
{
    public AudioClip selectSound;
    public AudioClip[] nemieCollideSounds;
    public EmoteIDs[] nemieCollideEmotes;

    public void OnNemieCollision(Nemie nemie, Vector3 relativeVelocity)
    {
        if (nemieCollideSounds.Length > 0)
        {
            AudioClip collideSound = Utility.Random(nemieCollideSounds);
            if (collideSound != null)
            {
                GlobalCustomSound.PlayClipAtPoint(collideSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");
            }
        }
        if (nemieCollideEmotes.Length > 0)
        {
            EmoteIDs collideEmote = Utility.Random(nemieCollideEmotes);
            if (collideEmote != EmoteIDs.Undefined)
            {
                var animControl = GetComponent<PlayerAnimationControl>();
                if (animControl != null)
                    animControl.PerformEmote(collideEmote);
            }
        }
    }

}
