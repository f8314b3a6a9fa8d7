/*
 * Swaps a renderer's materials for a painted set on the first pencil paint and puts the stored
 * originals back on reset. alreadyPainted makes each call act once until the other one has run.
 */
using UnityEngine;

public class PencilPaintableObject : MonoBehaviour
{
    public Renderer renderer;
	public Material[] paintedMaterials;

    Material[] originalMaterials;

	bool alreadyPainted = false;

    public bool AlreadyPainted
    {
        get
        {
            return alreadyPainted;
        }
    }

    void Start()
    {
        if(renderer != null)
        {
            originalMaterials = renderer.materials;
        }
    }

    public void OnPencilPaint()
    {
		if(!alreadyPainted)
        {
			if(renderer != null &&	paintedMaterials != null)
            {
                // The originals are read again just before the swap, so changes made since Start
                // are what a reset restores.
                originalMaterials = renderer.materials;
                renderer.materials = paintedMaterials;
            }

            alreadyPainted = true;
        }
    }

    public void ResetObject()
    {
        if(alreadyPainted)
        {
            if(renderer != null)
            {
                renderer.materials = originalMaterials;
            }
            alreadyPainted = false;
        }
    }
}
