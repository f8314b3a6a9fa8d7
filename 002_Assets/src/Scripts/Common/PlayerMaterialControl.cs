/*
 * Swaps one material slot on each listed renderer between a default material and named
 * alternatives. Start records the material in the first valid slot as the default. It warns when
 * another slot holds a different material or an index is out of range. ChangeMaterial, by key or
 * by material, writes into every valid slot, and ResetMaterial puts the recorded default back.
 */
using UnityEngine;

public class PlayerMaterialControl : MonoBehaviour
{
    [System.Serializable]
    public class MaterialRenderer
    {
        [Tooltip("The material renderer.")]
        public Renderer renderer;
        [Tooltip("The material index in the renderer.")]
        public int materialIndex;
    }
    [System.Serializable]
    public class PredefMaterial
    {
        [Tooltip("The key of the pre-defined material.")]
        public string key;
        [Tooltip("The material.")]
        public Material material;
    }
    [Tooltip("The material renderers.")]
    public MaterialRenderer[] renderers;
    [Tooltip("Pre-defined materials.")]
    public PredefMaterial[] predefined;

    Material defaultMaterial;

    void Start()
    {
        for(var i = 0; i < renderers.Length; i++)
        {
            var matIdx = renderers[i].materialIndex;
            var rend = renderers[i].renderer;
            var mats = rend.sharedMaterials;
            if (matIdx >= 0 && matIdx < mats.Length)
            {
                // Only the first valid slot sets the default, so all slots are expected to start
                // with that same material.
                if (defaultMaterial == null)
                {
                    defaultMaterial = mats[matIdx];
                }
                else if (mats[matIdx] != defaultMaterial)
                {
                    Debug.LogWarning("The material is not the same as default at index " + i + ".", rend);
                }
            }
            else
            {
                Debug.LogWarning("The material index is out of range at index " + i + ".", rend);
            }
        }
    }

    public void ChangeMaterial(string predefinedKey)
    {
        // The key "default" is reserved and restores the material recorded in Start before the
        // predefined list is searched.
        if (predefinedKey == "default")
        {
            ChangeMaterial(defaultMaterial);
            return;
        }

        var found = false;
        for (var i = 0; i < predefined.Length; i++)
        {
            // The first entry with a matching key wins; keys are compared exactly, with case
            // counting.
            if (string.Equals(predefined[i].key, predefinedKey))
            {
                ChangeMaterial(predefined[i].material);
                found = true;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarning("Unable to find pre-defined material with key: " + predefinedKey, this);
        }
    }

    public void ChangeMaterial(Material newMaterial)
    {
        for (var i = 0; i < renderers.Length; i++)
        {
            var matIdx = renderers[i].materialIndex;
            var rend = renderers[i].renderer;
            var mats = rend.sharedMaterials;
            if (matIdx >= 0 && matIdx < mats.Length)
            {
                mats[matIdx] = newMaterial;
                // sharedMaterials returns a copy, so the changed array is assigned back; slots
                // with an out-of-range index are skipped here without a warning.
                rend.sharedMaterials = mats;
            }
        }
    }

    public void ResetMaterial()
    {
        ChangeMaterial(defaultMaterial);
    }
}
