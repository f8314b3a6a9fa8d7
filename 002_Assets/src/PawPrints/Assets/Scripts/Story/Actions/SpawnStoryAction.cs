/*
 * Instantiates a prefab for a story step and removes it again when the action is deinitialized.
 * GetPrefab picks the first parameterPrefabs entry that matches either the active character or a
 * story parameter, and falls back to spawnPrefab. With spawnInInitialize set, the object is
 * created inactive during InitializeAction and only activated on execute; otherwise it is created
 * on execute. SpawnObject and DespawnSpawned keep the StoryActionArea's ID registry and story
 * agent list in step with the spawned object's lifetime.
 */
using UnityEngine;

public class SpawnStoryAction : StoryAction
{
    /// <summary>
    /// Selects what an entry's typeString is compared with: the active character's type name, or
    /// story parameter one, two or three. Each Param value behaves exactly like its Character
    /// variant.
    /// </summary>
    public enum ParameterType
    {
        CurrentCharacter,
        ParamOne,
        ParamOneCharacter,
        ParamTwo,
        ParamTwoCharacter,
        ParamThree,
        ParamThreeCharacter,
    }

    [System.Serializable]
    public class ParameterPrefab
    {
        public ParameterType paramType;
        public string typeString;
        public GameObject prefab;
    }

    // Should we spawn the object immediately when we spawn?
    public bool spawnInInitialize = true;

    // The ID of the object we've spawned..
    public string spawnedID;

    public GameObject spawnPrefab;
    public ParameterPrefab[] parameterPrefabs;
    public Transform spawnTransform;
    public bool useSpawnTransformParent;

    /// <summary>
    /// On execute, receives the spawned object and this action so that other actions can refer to
    /// them.
    /// </summary>
    public GameObjectVariable objectVariable;

    private bool hasSpawned = false;

    protected GameObject spawnedObj;

    /// <summary>
    /// True only when ObjectSpawned accepted the ID. DespawnSpawned calls ObjectDespawned only in
    /// that case.
    /// </summary>
    private bool ownSpawnedObject;

    /// <summary>
    /// Applied as localScale after placement, so with useSpawnTransformParent the scale is relative
    /// to the spawn transform.
    /// </summary>
    public Vector3 spawnScale = Vector3.one;

    public override Color SchemeColor
    {
        get
        {
            return new Color(0.11f, 0.53f, 1f);
        }
    }

    public override void InitializeAction(bool repeated)
    {
        for (int i = 0; i < parameterPrefabs.Length; ++i)
        {
            if (parameterPrefabs[i].prefab == null)
            {
                Debug.LogError("SpawnStoryAction missing character prefab at index " + i, this);
            }
        }

        if (spawnInInitialize)
        {
            SpawnObject(spawnInactive: true);
        }
    }

    public override void ExecuteAction()
    {
        if (!spawnInInitialize)
        {
            SpawnObject(spawnInactive: false);
        }
        else if (spawnedObj != null)
        {
            spawnedObj.SetActive(true);
        }

        // If spawning failed, the variable receives null.
        if (objectVariable != null)
        {
            objectVariable.Value = spawnedObj;
            objectVariable.SpawnAction = this;
        }

        // The action counts as done right after execute, even if no object was created.
        hasSpawned = true;
    }

    public override bool IsActionDone()
    {
        return hasSpawned;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        DespawnSpawned();

        hasSpawned = false;
        base.DeinitializeAction(reset);
    }

    /// <summary>
    /// Entries are checked in order and the first match decides. A match with a null prefab stops
    /// the search and falls back to spawnPrefab. For example, if story parameter one is "cat" and a
    /// ParamOne entry has typeString "Cat", that entry's prefab is used. A CurrentCharacter entry
    /// would instead need the exact ToyType name.
    /// </summary>
    private GameObject GetPrefab(Toys.ToyType toyType)
    {
        if (parameterPrefabs != null)
        {
            for (int i = 0; i < parameterPrefabs.Length; ++i)
            {
                ParameterType paraType = parameterPrefabs[i].paramType;

                if (paraType == ParameterType.CurrentCharacter)
                {
                    // This comparison is case-sensitive, unlike the one for parameter entries.
                    if (parameterPrefabs[i].typeString == toyType.ToString())
                    {
                        if (parameterPrefabs[i].prefab != null)
                        {
                            return parameterPrefabs[i].prefab;
                        }
                        
                        break;
                    }
                }
                else if (paraType == ParameterType.ParamOne || paraType == ParameterType.ParamOneCharacter)
                {
                    GameObject prefab;
                    if (GetParamPrefab(0, parameterPrefabs[i], out prefab))
                    {
                        if (prefab != null)
                        {
                            return prefab;
                        }
                        
                        break;
                    }
                }
                else if (paraType == ParameterType.ParamTwo || paraType == ParameterType.ParamTwoCharacter)
                {
                    GameObject prefab;
                    if (GetParamPrefab(1, parameterPrefabs[i], out prefab))
                    {
                        if (prefab != null)
                        {
                            return prefab;
                        }
                        
                        break;
                    }
                }
                else if (paraType == ParameterType.ParamThree || paraType == ParameterType.ParamThreeCharacter)
                {
                    GameObject prefab;
                    if (GetParamPrefab(2, parameterPrefabs[i], out prefab))
                    {
                        if (prefab != null)
                        {
                            return prefab;
                        }
                        
                        break;
                    }
                }
            }
        }

        return spawnPrefab;
    }

    private bool GetParamPrefab(int index, ParameterPrefab paramPrefab, out GameObject resultPrefab)
    {
        // A null story parameter never matches. Otherwise the comparison ignores case by
        // upper-casing both sides.
        string param = DisplayTextStoryAction.GetStoryParameter(index);

        if (param != null && paramPrefab.typeString.ToUpper() == param.ToUpper())
        {
            resultPrefab = paramPrefab.prefab;
            return true;
        }
        
        resultPrefab = null;
        return false;
    }

    private void SpawnObject(bool spawnInactive)
    {
        PlayerManager.SpawnedCharacterInfo spawnedInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

        // With no active character, the default ToyType is used for CurrentCharacter matching.
        GameObject prefab = GetPrefab(spawnedInfo != null ? spawnedInfo.characterType : default(Toys.ToyType));

        if (prefab != null)
        {
            spawnedObj = GameObject.Instantiate<GameObject>(prefab);

            if (spawnInactive)
            {
                spawnedObj.SetActive(false);
            }

            // Cleared here so IsActionDone stays false until ExecuteAction, even when spawning
            // happens during initialize.
            hasSpawned = false;

            if (spawnedID.Length > 0)
            {
                // Register the spawned object, if it has an ID..
                ownSpawnedObject = StoryActionArea.ObjectSpawned(spawnedID, spawnedObj);
            }

            if (spawnTransform != null)
            {
                if (useSpawnTransformParent)
                {
                    // When parented, zeroed local position and rotation put the object exactly on
                    // the spawn transform, and it then moves with it.
                    spawnedObj.transform.parent = spawnTransform;
                    spawnedObj.transform.localPosition = Vector3.zero;
                    spawnedObj.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    // Otherwise only the spawn transform's world pose at this moment is copied.
                    spawnedObj.transform.position = spawnTransform.position;
                    spawnedObj.transform.rotation = spawnTransform.rotation;
                }
            }

            spawnedObj.transform.localScale = spawnScale;

            // Register the story agent!
            StoryAgent agent = spawnedObj.GetComponentInChildren<StoryAgent>();
            // Only the first StoryAgent found in the hierarchy is added to the area.
            // DespawnSpawned looks it up the same way to remove it.
            if (agent != null)
            {
                parentActionArea.AddStoryAgent(agent);
            }
        }
        else
        {
            Debug.LogWarning("SpawnStoryAction requires a prefab to spawn!", this);
        }
    }

    public void DespawnSpawned()
    {
        if (spawnedObj != null)
        {
            // Deregister a story agent first ..
            StoryAgent agent = spawnedObj.GetComponentInChildren<StoryAgent>();
            if (agent != null)
            {
                parentActionArea.RemoveStoryAgent(agent);
            }

            if (ownSpawnedObject)
            {
                StoryActionArea.ObjectDespawned(spawnedID);
                ownSpawnedObject = false;
            }

            // An ObjectGUILocator, if present, destroys the object itself. Without one, the object
            // is destroyed directly.
            ObjectGUILocator locator = spawnedObj.GetComponent<ObjectGUILocator>();
            if (locator != null)
            {
                locator.DestroyObject();
            }
            else
            {
                GameObject.Destroy(spawnedObj);
            }
        }

        // Cleared even when nothing was spawned, so later calls do nothing.
        spawnedObj = null;
    }
}
