using UnityEngine;

/// <summary>
/// Base interactable. It plays a 2D sound and swaps a random material onto every listed renderer,
/// optionally reverting it after a timer.
/// </summary>
public class InteractibleObject : MonoBehaviour
{
    // custom stuff
    public string analyticEventName = string.Empty;
    public AudioClip interactionSound;

    // materials
    public Renderer[] interactionRenderers;
    public MaterialUpdate[] interactionMaterials;

    // material stuff
    Material defaultMaterial = null;
    /// <summary>
    /// Passed by ref to Utility.Random on every interaction. It is -1 until the first pick.
    /// </summary>
    int lastMaterialIndex = -1;
    Material resetMaterial = null;
    float resetTimer = 0f;

    bool isInteractionFaked = false;

    public Toys.ToyType inputToyType { get; set; }

    /// <summary>
    /// Only the first renderer's material is recorded, and a timed revert sets every renderer back
    /// to it.
    /// </summary>
    protected void Start()
    {
        // record the default material
        if (interactionRenderers.Length > 0)
        {
            defaultMaterial = interactionRenderers[0].sharedMaterial;
        }
    }

    protected void Update()
    {
        // A non-null resetMaterial means a timed revert is pending.
        if (resetMaterial != null)
        {
            resetTimer -= Time.deltaTime;

            if (resetTimer <= 0f)
            {
                SetMaterial(resetMaterial);
                resetMaterial = null;
                resetTimer = 0f;
            }
        }
    }


    public void FakeInteraction()
    {
        // consider ourselves to be faking an interaction; that way, if we have a timed material update, we can reset after the faked time period;
        // otherwise, it would look weird if we faked a click but there was nothing triggered to go back to the default material after a while...

        // fake a player interaction
        PlayerManager.SpawnedCharacterInfo info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
       
        isInteractionFaked = true;
        // Interacts at this object's own position on behalf of the current active character.
        OnPlayerInteraction(info.characterObject, transform.position);
        isInteractionFaked = false;
    }

    public virtual bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        // play sounds; randomly change materials
        if (interactionSound != null)
        {
            GlobalCustomSound.Play2DClip(interactionSound, Vector3.zero);
        }

        if (interactionMaterials != null && interactionMaterials.Length > 0)
        {
            // Null entries in the list are skipped, leaving the current material in place.
            MaterialUpdate mat = Utility.Random(interactionMaterials, ref lastMaterialIndex);

            if (mat != null)
            {
                UpdateMaterial(mat);
            }
        }

        return true;
    }

    void UpdateMaterial(MaterialUpdate update)
    {
        // switch the material
        SetMaterial(update.material);

        // check the timer which can reset back to the default
        if (update.useTimer)
        {
            // Each timed update restarts the countdown. With activeTime 3, the revert happens 3 s
            // after the latest interaction; an untimed update cancels any pending revert.
            resetMaterial = defaultMaterial;
            resetTimer = update.activeTime;
        }
        else
        {
            resetMaterial = null;
            resetTimer = 0f;
        }
    }

    void SetMaterial(Material material)
    {
        foreach (var rend in interactionRenderers)
        {
            rend.sharedMaterial = material;
        }
    }

    //--- NFC ---
    void NFCAction(Toys.ToyType actionType)
    {
        // Only a toy whose type matches inputToyType fakes an interaction.
        if (inputToyType == actionType)
            FakeInteraction();
    }

    [System.Serializable]
    public class MaterialUpdate
    {
        public Material material;
        public bool useTimer = false;
        public float activeTime = 0f;
    }
}
