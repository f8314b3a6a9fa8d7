/*
 * Story action that removes spawned objects when it runs. InitializeAction only logs null entries
 * in either array. ExecuteAction first asks each linked SpawnStoryAction to despawn what it made.
 * Then, for each object variable that holds an object, it hands the object back to the spawn
 * action that the variable links to, or destroys the object itself and clears the variable when no
 * spawn action is linked.
 */
using UnityEngine;

public class DespawnStoryAction : SimpleStoryAction
{
    public SpawnStoryAction[] spawnActions;
    public GameObjectVariable[] objectVariables;

    public override Color SchemeColor
    {
        get
        {
            return new Color(0.11f, 1f, 0.59f);
        }
    }

    public override void InitializeAction(bool repeated)
    {
        base.InitializeAction(repeated);

        for (int i = 0; i < spawnActions.Length; i++) {
            if (spawnActions[i] == null) {
                Debug.LogError("DespawnStoryAction has a null spawn action link at index " + i + ".", this);
            }
        }

        for (int i = 0; i < objectVariables.Length; i++) {
            if (objectVariables[i] == null) {
                Debug.LogError("DespawnStoryAction has a null object varialbe link at index " + i + ".", this);
            }
        }
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        for (int i = 0; i < spawnActions.Length; i++) {
            if (spawnActions[i] != null) {
                spawnActions[i].DespawnSpawned();
            }
        }

        for (int i = 0; i < objectVariables.Length; i++) {
            // Null variables and variables that hold no object are skipped, so a variable that was
            // already cleared is left alone.
            if (objectVariables[i] != null && objectVariables[i].Value != null) {
                //Check if this object was created by another spawn action.
                SpawnStoryAction spawn = objectVariables[i].SpawnAction;
                if (spawn != null) {
                    spawn.DespawnSpawned();
                } else {
                    // With no linked spawn action, this action owns the cleanup, so it destroys
                    // the object and sets the variable to null so later readers no longer get the
                    // object.
                    UnityEngine.Object.Destroy(objectVariables[i].Value);
                    objectVariables[i].Value = null;
                }
            }
        }
    }
}
