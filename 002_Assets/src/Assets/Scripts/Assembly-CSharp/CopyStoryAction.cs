using UnityEngine;

/// <summary>
/// Instantiates a copy of an object found by spawn ID, by direct reference or through a variable,
/// and optionally registers it under spawnedID.
/// </summary>
public class CopyStoryAction : SimpleStoryAction
{
    public bool despawn = true;

    //optional string identifier to link spawned items to despawn.
    public string spawnedID;

    //Id of object to copy that has been spawned with a SpawnStoryAction.
    public string copyObjectID;

    //Object to copy as a child of this action.
    public GameObject copyObject;

    //Object to copy as a variable.
    public GameObjectVariable copyObjectVar;

    //Prefabs to spawn from if an object is not found.
    public GameObject[] defaultPrefabs;

    //Parent to add the copied object under.
    public Transform parentTransform;

    //If the copied object should be moved in the scene.
    public bool newPosition;

    //Local position of copied object if it is moved.
    public Vector3 localPosition = Vector3.zero;

    //Local rotation of copied object if it is moved.
    public Vector3 localRotation = Vector3.zero;

    //Variable to assign copied object to, used by scripts.
    public GameObjectVariable newObjectVar;

    //The object spawned that this action copied.
    private GameObject spawnedObject = null;

    /// <summary>
    /// This is true only when StoryActionArea accepted the registration, and only then is a despawn
    /// reported.
    /// </summary>
    private bool ownSpawnedObject = false;

    public override void InitializeAction(bool repeated)
    {
        // A copy left by an earlier run, for example with despawn off, is removed before starting
        // again.
        if(spawnedObject != null) {
            UnityEngine.Object.Destroy(spawnedObject);
            spawnedObject = null;
        }

        if (ownSpawnedObject) {
            StoryActionArea.ObjectDespawned(spawnedID);
        }

        ownSpawnedObject = false;

        if (copyObject == null && copyObjectVar == null && string.IsNullOrEmpty(copyObjectID)) {
            Debug.LogWarning ("CopyStoryAction is missing an object to copy.", this);
        }

        base.InitializeAction(repeated);
    }

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        //Find the game object to copy.
        GameObject objectToCopy = null;
        // The ID takes priority over copyObject, which takes priority over the variable. Default
        // prefabs are used only by the ID and variable paths.
        if (!string.IsNullOrEmpty (copyObjectID)) {
            objectToCopy = StoryActionArea.FindObject (copyObjectID);
            if (objectToCopy == null) {
                //Use default prefabs if an object is not found.
                objectToCopy = Utility.Random<GameObject> (defaultPrefabs);
            }

            if (objectToCopy == null) {
                Debug.LogWarning ("Unable to find object with ID: " + copyObjectID, this);
            }
        } else if (copyObject != null) {
            objectToCopy = copyObject;
        } else if (copyObjectVar != null) {
            objectToCopy = copyObjectVar.Value;
            if(objectToCopy == null) {
                //Use default prefabs if an object is not found.
                objectToCopy = Utility.Random<GameObject> (defaultPrefabs);
            }

            if (objectToCopy == null) {
                Debug.LogWarning("GameObject variable did not have an object set!", this);
            }
        }

        //Copy the object if found.
        if(objectToCopy != null) {
            spawnedObject = UnityEngine.Object.Instantiate(objectToCopy);

            // A null parentTransform places the copy at the scene root. Without newPosition it
            // keeps the source's world pose.
            spawnedObject.transform.SetParent(parentTransform);
            if(newPosition) {
                spawnedObject.transform.localPosition = localPosition;
                spawnedObject.transform.localRotation = Quaternion.Euler(localRotation);
            }

            // The copy is registered only when an ID is given.
            if (spawnedID.Length > 0) {
                ownSpawnedObject = StoryActionArea.ObjectSpawned(spawnedID, spawnedObject);
            }

            if(newObjectVar != null) {
                newObjectVar.Value = spawnedObject;
            }
        }
	}

    public override void DeinitializeAction(bool reset)
    {
        //Destroy the copied object if requested.
        if (despawn || reset) {
            if(spawnedObject != null) {
                UnityEngine.Object.Destroy(spawnedObject);
                spawnedObject = null;
            }

            if (ownSpawnedObject) {
                StoryActionArea.ObjectDespawned(spawnedID);
            }

            ownSpawnedObject = false;
        }

        base.DeinitializeAction(reset);
    }
}
