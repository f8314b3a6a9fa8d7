/*
 * Builds a Nemie object at initialize time and reveals it when executed. SpawnNemie instantiates
 * the base prefab and copies this action's settings, stage index and parent area onto its Nemie
 * component. It then attaches the letter's character model as a child and deactivates the whole
 * object. ExecuteAction activates the object and moves it to the spawn transform.
 * DeinitializeAction destroys it, so a reset builds a fresh instance.
 */
using UnityEngine;

public class SpawnNemieStoryAction : StoryAction
{
    public Transform spawnTransform;

    public string nemieCharacter = "A";

    public Vector3 spawnScale = Vector3.one;
    public PathConnector nemieStartPath;

    public bool overrideSettings = false;
    public Nemie.Settings nemieSettings;

    public bool startPhysicallyActive = false;
    public float physicsTime = 2f;
    public Vector3 startVelocity = Vector3.zero;
    public Vector3 startAngularVelocity = Vector3.zero;

    public Nemie.ReadyCondition nemieReadyCondition;
    public float nemieReadyDelay = 5f;
    public float nemieSpawnSoundDelay = 1f;

    /// <summary>
    /// Completion flag. ExecuteAction sets it even when nothing could be spawned.
    /// </summary>
    private bool hasSpawned = false;

    protected GameObject spawnedObj;

    public override Color SchemeColor
    {
        get
        {
            return new Color(0.11f, 0.53f, 1f);
        }
    }

    public override void InitializeAction(bool repeated)
    {
        hasSpawned = false;
        // Spawning here lets the object exist, inactive, before the action executes.
        SpawnNemie();
    }

    public override void ExecuteAction()
    {
        if (spawnedObj != null)
        {
            spawnedObj.SetActive(true);

            // The object is placed again because the spawn transform may have moved since
            // initialize.
            if (spawnTransform != null)
            {
                spawnedObj.transform.position = spawnTransform.position;
                spawnedObj.transform.rotation = spawnTransform.rotation;
            }
        }

        hasSpawned = true;
    }

    public override bool IsActionDone()
    {
        return hasSpawned;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        if (spawnedObj != null)
        {
            Destroy(spawnedObj);
            spawnedObj = null;
        }

        hasSpawned = false;
        base.DeinitializeAction(reset);
    }

    private void SpawnNemie()
    {
        GameObject basePrefab = PrefabRegister.Find("Base_Nemie");
        if (basePrefab != null)
        {
            spawnedObj = GameObject.Instantiate(basePrefab);

            if (spawnTransform != null)
            {
                spawnedObj.transform.position = spawnTransform.position;
                spawnedObj.transform.rotation = spawnTransform.rotation;
            }

            // This is an absolute scale, because the freshly instantiated object has no parent.
            spawnedObj.transform.localScale = spawnScale;

            Nemie nemie = spawnedObj.GetComponent<Nemie>();

            if (nemie != null)
            {
                nemie.nemieReadyCondition = nemieReadyCondition;
                nemie.nemieReadyDelay = nemieReadyDelay;
                nemie.nemieSpawnSoundDelay = nemieSpawnSoundDelay;

                nemie.nemieCharacter = nemieCharacter;
                nemie.startPath = nemieStartPath;

                // Without overrideSettings, the prefab's own Nemie settings are kept.
                if (overrideSettings)
                {
                    nemie.settings = nemieSettings;
                }

                nemie.StageIndex = parentStageIndex;

                nemie.ParentArea = parentActionArea;

                if (startPhysicallyActive)
                {
                    nemie.SetFalling(physicsTime, startVelocity, startAngularVelocity);
                }
            }

            // Spawn the visual stuff!
            GameObject charPrefab = PrefabRegister.Find(string.Format("Nemie_{0}", nemieCharacter.ToUpper()));
            // The lookup name is "Nemie_" plus the upper-cased letter, so "a" and "A" both resolve
            // to Nemie_A. A missing model leaves the base object without visuals.
            if (charPrefab != null)
            {
                GameObject characterModel = GameObject.Instantiate(charPrefab);
                // Local values are reset to identity so the model sits exactly on the base object.
                characterModel.transform.parent = spawnedObj.transform;
                characterModel.transform.localPosition = Vector3.zero;
                characterModel.transform.localRotation = Quaternion.identity;
                characterModel.transform.localScale = Vector3.one;
            }
            else
            {
                Debug.LogError("Unable to find nemie prefab for letter: " + nemieCharacter.ToUpper());
            }

            // Deactivated only after all setup is done, so the object stays hidden until
            // ExecuteAction.
            spawnedObj.SetActive(false);
        }
        else
        {
            // With no base prefab, spawnedObj stays null and ExecuteAction still completes.
            Debug.LogError("Unable to find base nemie prefab.");
        }
    }
}
