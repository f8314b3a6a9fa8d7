using UnityEngine;

/// <summary>
/// Story action for directly modifying the blend shader value of a mesh.
/// </summary>
public class BlendModifyStoryAction : SimpleStoryAction
{
    /// <summary>
    /// The shader material to modify.
    /// </summary>
    public Material blendMaterial;

    /// <summary>
    /// Alternatively a GameObject with a mesh renderer component grab the mesh material from there.
    /// </summary>
    public GameObject blendObject;

    /// <summary>
    /// The blend value to set to the shader.
    /// </summary>
    public float blendValue;

    /// <summary>
    /// The operation to perform on the save material shader parameter.
    /// </summary>
    public BlendOp blendOperator;

    /// <summary>
    /// The blend operators.
    /// </summary>
    public enum BlendOp
    {
        Add,
        Subtract,
        Multiply,
        Divide,
        Set
    }

    /// <summary>
    /// The default value for the blend value.
    /// </summary>
    private float defaultValue;

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        // The base runs first, so its initialization happens before the material is resolved.
        base.InitializeAction(repeated);

        if (blendMaterial == null)
        {
            if (blendObject != null)
            {
                Renderer renderer = blendObject.GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    // Reading renderer.material gives this renderer its own material instance, so
                    // other users of the same asset are unaffected.
                    blendMaterial = renderer.material;

                    // A material without _BlendValue is dropped, so no later Get or Set touches
                    // it, and ExecuteAction retries the lookup.
                    if (blendMaterial && blendMaterial.HasProperty("_BlendValue"))
                    {
                        defaultValue = blendMaterial.GetFloat("_BlendValue");
                    }
                    else
                    {
                        blendMaterial = null;
                    }
                }
            }
            else
            {
                Debug.LogWarning("BlendModifyStoryAction requires a blend material or blend object setup.", this);
            }
        }
        else
        {
            // A directly assigned material is changed in place for every user of it. Its starting
            // value is kept so DeinitializeAction can restore it.
            defaultValue = blendMaterial.GetFloat("_BlendValue");
        }
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        base.ExecuteAction();

        if (blendMaterial == null)
        {
            Renderer renderer = blendObject != null ? blendObject.GetComponentInChildren<Renderer>() : null;
            if (renderer != null)
            {
                blendMaterial = renderer.material;

                if (blendMaterial && blendMaterial.HasProperty("_BlendValue"))
                {
                    defaultValue = blendMaterial.GetFloat("_BlendValue");
                }
                else
                {
                    blendMaterial = null;
                }
            }

            if (blendMaterial == null)
            {
                Debug.LogWarning("BlendModifyStoryAction requires a blend material or blend object setup.", this);
            }
        }

        // Each execute reads the current value, so repeated runs of Add or Multiply build on each
        // other until deinitialization.
        if (blendMaterial != null)
        {
            // implement the blend op
            float current = blendMaterial.GetFloat("_BlendValue");
            // The result is clamped below. For example, 0.8 with Add 0.5 gives 1.3, which is
            // stored as 1.
            switch (blendOperator)
            {
                case BlendOp.Add:
                    current += blendValue;
                    break;

                case BlendOp.Subtract:
                    current -= blendValue;
                    break;

                case BlendOp.Multiply:
                    current *= blendValue;
                    break;

                case BlendOp.Divide:
                    // Dividing a positive value by zero gives infinity, which the clamp then turns
                    // into 1.
                    current /= blendValue;
                    break;

                case BlendOp.Set:
                    current = blendValue;
                    break;

                default:
                    Debug.LogWarning("Unknown blend operator: " + blendOperator, this);
                    break;
            }

            // clamp to 0.0 - 1.0
            current = Mathf.Clamp01(current);

            // set the final blend value
            blendMaterial.SetFloat("_BlendValue", current);
        }
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        // restore default blend value
        if (blendMaterial != null)
        {
            // Restores the value captured at initialization or at the first lazy lookup.
            blendMaterial.SetFloat("_BlendValue", defaultValue);
        }
        
        base.DeinitializeAction(reset);
    }
}
