using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns a random character's registered prefab through SpawnStoryAction. The pick comes from the
/// mask-filtered candidates and never includes the currently active character.
/// </summary>
public class SpawnCharacterStoryAction : SpawnStoryAction
{
    public Toys.ToyType[] spawnTypes;

    // Should we spawn any character, instead of using the spawn types list?
    public bool spawnAnyCharacter = true;

    // Should the character name be set in a story params?
    public bool setCharNameAsStoryParam = false;
    public int storyParamIndex;

    // The character masks we want to check..
    public IntStoryVariable maskVariable;

    /// <summary>
    /// When true, an empty candidate list is silent and no prefab is chosen.
    /// </summary>
    public bool allowNoSpawn;

    private bool hasInitializedBefore;

    public override void InitializeAction(bool repeated)
    {
        // The preset-prefab warning appears only on the first initialize of this component.
        if (!hasInitializedBefore)
        {
            hasInitializedBefore = true;

            if (spawnPrefab != null)
            {
                Debug.LogWarning("SpawnCharacterStoryAction has spawn prefab already set. Be aware that this will be ignored, as the prefab will still be automatically set once executed.", this);
            }
        }
        
        if (spawnTransform == null)
        {
            Debug.LogError("SpawnCharacterStoryAction requires a transform to spawn at!", this);
        }

        if (spawnInInitialize)
        {
            // The prefab must be chosen before base.InitializeAction, which spawns it when
            // spawnInInitialize is set.
            SetPrefab();
        }

        base.InitializeAction(repeated);
    }

    private void SetPrefab()
    {
        PlayerManager.SpawnedCharacterInfo spawnedInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
        Toys.ToyType spawnType = GetSpawnCharacterType(spawnedInfo.characterType);

        // The default ToyType means no character was picked. spawnPrefab is cleared, so the base
        // falls back to a matching parameter prefab or spawns nothing.
        if (spawnType != default(Toys.ToyType))
        {
            string toyName = ToyHelper.GetCharacterName(spawnType);
            int charIndex = ToyHelper.GetCharacterIndex(spawnType);

            spawnPrefab = GetCharacterPrefab(toyName);

            if (maskVariable != null)
            {
                // Clears the picked character's bit so later picks with the same mask skip it.
                // Example: mask 0b1011 with charIndex 1 becomes 0b1001.
                maskVariable.value &= ~(1 << charIndex);
            }

            // Set the character name as story param?
            // (Used by the two character story popups, to show which character was spawned!)
            if (setCharNameAsStoryParam)
            {
                DisplayTextStoryAction.SetStoryParameter(storyParamIndex, toyName);
            }
        }
        else
        {
            spawnPrefab = null;
        }
    }

    private Toys.ToyType GetSpawnCharacterType(Toys.ToyType except)
    {
        // -1 has every bit set, so without a mask variable every character passes the filter.
        int maskVal = -1;

        if (maskVariable != null)
        {
            maskVal = maskVariable.value;
        }

        // Create the list with character to chose from..
        int typeCount = (spawnAnyCharacter) ? ToyHelper.PlayableCharacters.Length : (spawnTypes.Length);
        List<Toys.ToyType> toys = new List<Toys.ToyType>(typeCount);

        if (spawnAnyCharacter)
        {
            FilterCharacters(ToyHelper.PlayableCharacters, maskVal, toys);
        }
        else
        {
            FilterCharacters(spawnTypes, maskVal, toys);
        }

        // List.Remove drops only the first occurrence of the active character.
        toys.Remove(except);

        // Add the possible characters to spawn to the list..
        if (toys.Count > 0)
        {
            // Selected the next character type to spawn..
            int rndIndex = Random.Range(0, toys.Count);

            return toys[rndIndex];
        }
        else
        {
            // Oooh no! No characters to spawn! Tell the creator!
            if (!allowNoSpawn)
            {
                Debug.LogError("There is no toy to spawn. Check the mask and spawn type list.", this);
            }
        }

        return default(Toys.ToyType);
    }

    private void FilterCharacters(Toys.ToyType[] toyTypes, int maskValue, List<Toys.ToyType> toyList)
    {
        for (int i = 0; i < toyTypes.Length; ++i)
        {
            int charIndex = ToyHelper.GetCharacterIndex(toyTypes[i]);

            // Tests bit charIndex of the mask. Example: charIndex 2 tests value 4.
            if ((maskValue & (1 << charIndex)) != 0)
            {
                // Found varient that should be picked from!
                toyList.Add(toyTypes[i]);
            }
        }
    }

    private GameObject GetCharacterPrefab(string toyName)
    {
        GameObject prefab = PrefabRegister.Find(toyName);

        if (prefab == null)
        {
            Debug.LogWarning("Unable to find character prefab with name: " + toyName, this);
        }

        return prefab;
    }

    public override void ExecuteAction()
    {
        if (spawnTransform != null)
        {
            if (!spawnInInitialize)
            {
                // When spawning happens at execute, the mask and the active character are also
                // read at execute.
                SetPrefab();
            }

            base.ExecuteAction();

            // Remove start on ground 
            if (spawnedObj != null)
            {
                StartOnGround sog = spawnedObj.GetComponent<StartOnGround>();

                if (sog != null)
                {
                    Destroy(sog);
                }
            }
        }
    }
}
