/*
 * Changes the shader float _BlendValue on a material by a chosen operation, but only when its
 * current value lies in the required range, then plays a success or failure clip. The material is
 * either assigned or taken from the first child renderer of blendObject and cached in
 * blendMaterial. It always reports done, so it never blocks InteractableTrigger.
 */
using UnityEngine;

public class TriggerModifyBlend : BaseTrigger
{
    public enum BlendOp
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Set
    }

    public Material blendMaterial;
    public GameObject blendObject;
    public float requireMinValue = 0f;
    public float requireMaxValue = 1f;
    public float blendValue;
    public BlendOp blendOperator;

    public AudioClip successClip;
    public AudioClip failureClip;

    protected override void OnTriggered()
    {
        if (blendMaterial == null && blendObject != null)
        {
            Renderer rend = blendObject.GetComponentInChildren<Renderer>();

            if (rend != null)
            {
                // Renderer.material returns this renderer's own instance, so the change affects
                // only that object. A material lacking _BlendValue is dropped and looked up again
                // on the next trigger.
                blendMaterial = rend.material;

                if (blendMaterial && !blendMaterial.HasProperty("_BlendValue"))
                {
                    blendMaterial = null;
                }
            }
        }

        if (blendMaterial)
        {
            float value = blendMaterial.GetFloat("_BlendValue");

            // The range is half open: with the default max of 1, a fully blended value of 1 fails
            // and plays the failure clip.
            if (value >= requireMinValue && value < requireMaxValue)
            {
                switch (blendOperator)
                {
                    case BlendOp.Add:
                        value += blendValue;
                        break;
                    case BlendOp.Subtract:
                        value -= blendValue;
                        break;
                    case BlendOp.Multiply:
                        value *= blendValue;
                        break;
                    case BlendOp.Divide:
                        value /= blendValue;
                        break;
                    case BlendOp.Set:
                        value = blendValue;
                        break;
                    default:
                        Debug.LogWarning("Unknown blend operator: " + blendOperator, this);
                        break;
                }

                // For example, value 0.9 with Add and blendValue 0.25 gives 1.15, which is stored
                // as 1.
                value = Mathf.Clamp01(value);
                blendMaterial.SetFloat("_BlendValue", value);

                if (successClip != null)
                {
                    // play success sound
                    GlobalCustomSound.Play2DClip(successClip, Vector3.zero);
                }
            }
            else
            {
                // play fail sound
                if (failureClip != null)
                {
                    GlobalCustomSound.Play2DClip(failureClip, Vector3.zero);
                }
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return true;
    }
}
