/*
 * Destroys the object StoryActionArea holds under spawnID, reporting the despawn first. An empty
 * ID or no match does nothing, and it always reports done.
 */
using UnityEngine;

public class TriggerDespawnObject : BaseTrigger
{
    public string spawnID;

    protected override void OnTriggered()
    {
        // get the thing to destroy
        if (!string.IsNullOrEmpty(spawnID))
        {
            GameObject obj = StoryActionArea.FindObject(spawnID);

            if (obj != null)
            {
                StoryActionArea.ObjectDespawned(spawnID);
                Destroy(obj);
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return true;
    }
}
