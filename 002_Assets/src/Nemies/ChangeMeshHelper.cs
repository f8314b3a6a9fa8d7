/*
 * Temporarily replaces an object's look and can put it back. By default ChangeMesh stores the mesh
 * and materials of the first child SkinnedMeshRenderer, or failing that of this object's
 * MeshFilter and Renderer, and installs replaceMesh and replaceMaterials; ResetMesh writes the
 * stored values back. With objectDrivenChange it hides standardObject and shows changedObject
 * instead, and reverses this on reset. The changed flag pairs the calls, because a second
 * ChangeMesh would overwrite the stored originals with the replacements. With autoReset, Update
 * reverts the change after autoResetTime seconds of scaled time.
 */
using UnityEngine;

public class ChangeMeshHelper : MonoBehaviour
{
    private Mesh originalMesh;
    private Material[] originalMaterials;

    public Mesh replaceMesh;
    public Material[] replaceMaterials;

    public AudioClip changeSound;

    public bool autoReset;
    public float autoResetTime = 3f;
    private bool changed;
    private float resetTimer;

    public bool objectDrivenChange;
    public GameObject changedObject;
    public GameObject standardObject;

    public void ChangeMesh()
    {
        if (changed)
            return;

        if (!objectDrivenChange)
        {
            SkinnedMeshRenderer skinnedRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            MeshFilter meshFilterInstance = null;
            if (skinnedRenderer == null)
            {
                // Without a skinned renderer, this object needs both a Renderer and a MeshFilter.
                // If either is missing, the call returns with changed still false and no sound
                // played.
                if (GetComponent<Renderer>() == null)
                    return;
                meshFilterInstance = gameObject.GetComponent<MeshFilter>();
                if (meshFilterInstance == null)
                    return;
            }

            resetTimer = 0f;

            if (skinnedRenderer != null)
            {
                originalMesh = skinnedRenderer.sharedMesh;
                originalMaterials = skinnedRenderer.sharedMaterials;

                skinnedRenderer.sharedMesh = replaceMesh;
                skinnedRenderer.sharedMaterials = replaceMaterials;
            }
            else
            {
                // Mesh
                originalMesh = meshFilterInstance.mesh;
                // This path goes through the mesh and materials properties of the MeshFilter and
                // Renderer, whereas the skinned path reads and writes the shared mesh and
                // materials.
                originalMaterials = GetComponent<Renderer>().materials;

                meshFilterInstance.mesh = replaceMesh;
                GetComponent<Renderer>().materials = replaceMaterials;
            }
        }
        else
        {
            standardObject.SetActive(false);
            changedObject.SetActive(true);
        }

        if (changeSound != null)
            GlobalCustomSound.PlayClipAtPoint(changeSound, transform.position, 1f, 10f, 250f, 93f, 1f, "global");

        changed = true;
    }

    public void ResetMesh()
    {
        if (!changed)
            return;

        if (!objectDrivenChange)
        {
            SkinnedMeshRenderer skinnedRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
            MeshFilter meshFilterInstance = null;
            if (skinnedRenderer == null)
            {
                if (GetComponent<Renderer>() == null)
                    return;
                meshFilterInstance = gameObject.GetComponent<MeshFilter>();
                if (meshFilterInstance == null)
                    return;
            }

            if (skinnedRenderer != null)
            {
                skinnedRenderer.sharedMesh = originalMesh;
                skinnedRenderer.sharedMaterials = originalMaterials;
            }
            else
            {
                meshFilterInstance.mesh = originalMesh;
                GetComponent<Renderer>().materials = originalMaterials;
            }
        }
        else
        {
            standardObject.SetActive(true);
            changedObject.SetActive(false);
        }

        changed = false;
    }

    private void Update()
    {
        if (autoReset && changed)
        {
            resetTimer += Time.deltaTime;
            if (resetTimer >= autoResetTime)
            {
                // Subtracting keeps the overshoot. Example: with autoResetTime 3 the reset fires
                // on the first frame where the accumulated scaled time reaches 3 s, and a
                // timeScale of zero holds the timer.
                resetTimer -= autoResetTime;
                ResetMesh();
            }
        }
    }
}
