/*
 * Chooses the prefab that SpawnStoryAction spawns by indexing spawnOptions with an integer story
 * variable. With spawnInInitialize set, the index is read during initialize; otherwise it is read
 * at execute. In both cases it is read before the base call that does the spawning.
 */
using UnityEngine;

public class SpawnIndexStoryAction : SpawnStoryAction
{
    public IntStoryVariable spawnIndex;

    public GameObject[] spawnOptions;

    public override void InitializeAction(bool repeated)
    {
        for (int i = 0; i < spawnOptions.Length; ++i)
        {
            if (spawnOptions[i] == null)
            {
                Debug.LogError("SpawnIndexStoryAction has spawn option that is null on index " + i, this);
            }
        }

        if (spawnIndex != null)
        {
            if (spawnInInitialize)
            {
                int idx = spawnIndex.value;

                // An out-of-range index leaves spawnPrefab as it was, so the base spawns whatever
                // it held before.
                if (idx >= 0 && idx < spawnOptions.Length)
                {
                    spawnPrefab = spawnOptions[idx];
                }
                else
                {
                    Debug.LogError("SpawnIndexStoryAction had index out of range: " + idx, this);
                }
            }
        }
        else
        {
            Debug.LogError("SpawnIndexStoryAction didn't have spawn index variable set.", this);
        }

        base.InitializeAction(repeated);
    }

    public override void ExecuteAction()
    {
        // If spawning already happened at initialize, the prefab choice is made and is not read
        // again here.
        if (spawnIndex != null && !spawnInInitialize)
        {
            int idx = spawnIndex.value;

            if (idx >= 0 && idx < spawnOptions.Length)
            {
                spawnPrefab = spawnOptions[idx];
            }
            else
            {
                Debug.LogError("SpawnIndexStoryAction had index out of range: " + idx, this);
            }
        }

        base.ExecuteAction();
    }
}
