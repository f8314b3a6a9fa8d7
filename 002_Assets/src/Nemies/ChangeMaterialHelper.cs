/*
 * Swaps the material on the first SkinnedMeshRenderer found under this object, in one of three
 * modes. Start caches that renderer and its original material, so ChangeMaterial and AbortChanging
 * must not run before it. Animated steps through otherMaterials every changeTime seconds until
 * aborted. RandomOverTime shows the material from otherMaterials.Random() for changeTime seconds
 * and then restores the original. OneShot waits changeTime seconds, advances to the next material
 * once and keeps it. Update counts unscaled time, so changes still happen while Time.timeScale is
 * zero.
 */
using UnityEngine;

public class ChangeMaterialHelper : MonoBehaviour
{
	public enum ChangeMethod
    {
        Animated,
        RandomOverTime,
        OneShot
    }

    public ChangeMethod changeMethod;
	public Material[] otherMaterials;

    public bool autoStartChanging;

    public float changeTime = 1f;

    private SkinnedMeshRenderer skinnedRenderer;
    private Material originalMaterial;

    private bool activated;
    private float deactivateTimer;
    private int currentMaterialIndex;

	void Start () 
    {
        skinnedRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
        originalMaterial = skinnedRenderer.sharedMaterial;
        if (autoStartChanging)
            ChangeMaterial();
	}

	void Update () 
    {
        if (activated)
        {
            deactivateTimer -= Time.unscaledDeltaTime;
            if (deactivateTimer <= 0f)
            {
                if (changeMethod == ChangeMethod.Animated)
                {
                    // Adding rather than resetting keeps the overshoot, so the cadence does not
                    // drift with frame time. Example with three materials: the index runs 0, 1, 2,
                    // 0, one step every changeTime seconds.
                    deactivateTimer += changeTime;
                    currentMaterialIndex = (currentMaterialIndex + 1) % otherMaterials.Length;
                    skinnedRenderer.sharedMaterial = otherMaterials[currentMaterialIndex];
                }
                else if (changeMethod == ChangeMethod.OneShot)
                {
                    // ChangeMaterial does not reset the index for OneShot, so each run advances
                    // from the last stored index. On a fresh component with more than one
                    // material, this lands on index 1.
                    currentMaterialIndex = (currentMaterialIndex + 1) % otherMaterials.Length;
                    skinnedRenderer.sharedMaterial = otherMaterials[currentMaterialIndex];
                    activated = false;
                }
                else
                {
                    activated = false;
                    ReturnOriginal();
                }
            }
        }
	}

    public void ChangeMaterial()
    {
        // Ignored while a change is running, so repeated calls do not restart the timer.
        if (activated)
            return;

        switch (changeMethod)
        {
            case ChangeMethod.Animated:
                activated = true;
                deactivateTimer = changeTime;
                skinnedRenderer.sharedMaterial = otherMaterials[0];
                currentMaterialIndex = 0;
                break;
            case ChangeMethod.RandomOverTime:
                activated = true;
                deactivateTimer = changeTime;
                skinnedRenderer.sharedMaterial = otherMaterials.Random();
                break;
            case ChangeMethod.OneShot:
                activated = true;
                deactivateTimer = changeTime;
                break;
        }
    }

    public void AbortChanging()
    {
        if (activated)
        {
            activated = false;
            ReturnOriginal();
        }
    }

    void ReturnOriginal()
    {
        skinnedRenderer.sharedMaterial = originalMaterial;
    }
}
