/*
 * Spawns an emote icon prefab as a child on first activation, then scales and fades it in, or
 * fades it out, with coroutines. The shown emote is picked through an Animator trigger. The icon
 * is created once and reused until DestroyEmoteIcon clears it. SetEmote does nothing before the
 * icon exists, so ActivateEmoteIcon has to come first.
 */
using UnityEngine;
using System.Collections;

public class CharacterEmote : MonoBehaviour
{
    public GameObject emoteIconPrefab;
    public MCEmoteIDs emoteID;
    public RuntimeAnimatorController controller;
    public Vector3 localIconOffset = Vector3.zero;
    public float timeForScaling = 0.2f;
    /// <summary>
    /// SmoothDamp velocity for the appear scaling, carried between frames.
    /// </summary>
    private Vector3 velocity;

    private GameObject spawnedEmoteIcon;


    /// <summary>
    /// If the emote icon is disabled at start of game, call this function to spawn the icon.
    /// </summary>
    private void SpawnEmoteIcon() {
        if (spawnedEmoteIcon != null) {
            return;
        }
        // The prefab's position plus localIconOffset is divided component-wise by this object's
        // scale, so the offset keeps its world size. For example, a parent scale of 2 and a summed
        // offset of (0, 1, 0) gives local (0, 0.5, 0), which is 1 unit up in world space.
        Vector3 iconPos = emoteIconPrefab.transform.position;
        GameObject icon = Instantiate(emoteIconPrefab);
        if (icon != null) {
            icon.transform.parent = transform;
            Vector3 scale = new Vector3(1 / transform.localScale.x, 1 / transform.localScale.y, 1 / transform.localScale.z);
            icon.transform.localPosition = Vector3.Scale(scale, (iconPos + localIconOffset));
            if (controller != null && icon != null) {
                Animator animator = icon.GetComponentInChildren<Animator>();

                if (animator != null) {
                    animator.runtimeAnimatorController = controller;
                }
            }
            if (icon != null) {
                // The floating effect updates its base position only after the icon has its final
                // local position.
                FloatingTransformEffect ft = icon.GetComponentInChildren<FloatingTransformEffect>();
                if (ft != null) {
                    ft.UpdateBasePosition();
                }
            }
            spawnedEmoteIcon = icon;
        }
    }

    public void ActivateEmoteIcon() {
        if (spawnedEmoteIcon == null) {
            SpawnEmoteIcon();
        }
        if (spawnedEmoteIcon != null) {
            // The coroutine is started by name. Each call starts a new run, and that run shares
            // the velocity field with any run still going.
            StartCoroutine("PlayAppearIcon");
        }
    }

    public void DeactivateEmoteIcon() {
        if (spawnedEmoteIcon != null) {
            StartCoroutine("PlayDisappearIcon");
        }
    }

    public void DestroyEmoteIcon() {
        if (spawnedEmoteIcon != null) {
            Destroy(spawnedEmoteIcon);
            spawnedEmoteIcon = null;
        }
    }

    public void SetEmote(MCEmoteIDs emote) {
        if (spawnedEmoteIcon != null) {
            Animator animator = spawnedEmoteIcon.GetComponentInChildren<Animator>();
            if (animator != null) {
                // The trigger is the enum member's name in lower case, so the controller's trigger
                // names must be lower case.
                animator.SetTrigger(emote.ToString().ToLower());
            }
        }
    }

    IEnumerator PlayAppearIcon() {
        // The current scale is the target: the icon starts from zero and grows with SmoothDamp
        // until it is within 0.1 of that target. Alpha rises by deltaTime / timeForScaling each
        // frame, so with 0.2 s it is full after about 0.2 s. Alpha is set to exactly 1 when the
        // loop ends. A SpriteRenderer on the icon's root object is required.
        Vector3 targetScale = spawnedEmoteIcon.transform.localScale;
        spawnedEmoteIcon.transform.localScale = Vector3.zero;
        spawnedEmoteIcon.SetActive(true);
        SpriteRenderer r = spawnedEmoteIcon.GetComponent<SpriteRenderer>();
        Color targetColor = r.color;
        targetColor.a = 0;
        while (Mathf.Abs(Vector3.Distance(spawnedEmoteIcon.transform.localScale, targetScale)) >= 0.1f) {
            spawnedEmoteIcon.transform.localScale = Vector3.SmoothDamp(spawnedEmoteIcon.transform.localScale, targetScale, ref velocity, (timeForScaling));
            targetColor.a += Time.deltaTime / timeForScaling;
            r.color = targetColor;
            yield return null;
        }
        r.color = new Color(targetColor.r, targetColor.g, targetColor.b, 1);
    }

    IEnumerator PlayDisappearIcon() {

        // Alpha falls from 1 over timeForScaling before the icon is deactivated. Scale is left
        // untouched, so the next appear uses it as its target again.
        SpriteRenderer r = spawnedEmoteIcon.GetComponent<SpriteRenderer>();
        Color targetColor = r.color;
        targetColor.a = 1;
        while (targetColor.a > 0) {
            targetColor.a -= Time.deltaTime / timeForScaling;
            r.color = targetColor;
            yield return null;
        }
        spawnedEmoteIcon.SetActive(false);

    }
}
