/*
 * Responds to an interaction with up to three independent extras at the interaction point: a
 * spawned effect with identity rotation, one randomly picked clip, and a splash from an
 * OceanSplash on this same object. It does not call the base method, so the base sound and
 * material swap never run.
 */
using UnityEngine;

public class InteractEffect : InteractibleObject
{
    public GameObject spawnEffect;
    public AudioClip[] spawnClips;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        // spawn an effect? 
        if (spawnEffect != null)
        {
            Instantiate(spawnEffect, interactPos, Quaternion.identity);
        }

        // play a sound?
        if (spawnClips != null && spawnClips.Length > 0)
        {
            AudioClip clip = Utility.Random(spawnClips);

            if (clip != null)
            {
                GlobalCustomSound.PlayClipAtPoint(clip, interactPos);
            }
        }

        // splash some water?
        OceanSplash splashController = gameObject.GetComponent<OceanSplash>();

        if (splashController != null)
        {
           splashController.Splash(interactPos, 1f, 1f);
        }

        return true;
    }
}
