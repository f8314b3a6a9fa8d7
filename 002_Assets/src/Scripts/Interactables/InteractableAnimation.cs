/*
 * Sets one randomly chosen animator trigger and spawns the particle prefab at this object's own
 * position, not the interaction point, using the prefab's rotation. It then runs the base sound
 * and material behaviour.
 */
using UnityEngine;

public class InteractableAnimation : InteractibleObject
{
    public Animator animator;
    public string[] animationTriggers;
    public GameObject particleEffectPrefab;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        // play an animation
        if (animator != null && animationTriggers != null && animationTriggers.Length > 0)
        {
            string elem = Utility.Random(animationTriggers);
            animator.SetTrigger(elem);
        }

        if (particleEffectPrefab != null)
        {
            Instantiate(particleEffectPrefab, transform.position, particleEffectPrefab.transform.rotation);
        }

        return base.OnPlayerInteraction(playerObject, interactPos);
    }
}
