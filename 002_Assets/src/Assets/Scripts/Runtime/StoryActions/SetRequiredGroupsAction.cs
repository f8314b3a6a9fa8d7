/*
 * On execution, replaces the RuntimeSceneManager's required groups with the configured list. A
 * null list only clears them. If no manager was found in Start, nothing happens.
 */
using UnityEngine;

public class SetRequiredGroupsAction : SimpleStoryAction {

	[SerializeField]
	string[] requiredGroups;
    RuntimeSceneManager sceneManager;
    
    void Start() {
        sceneManager = FindObjectOfType<RuntimeSceneManager>();
    }

	public override void ExecuteAction ()
	{
		base.ExecuteAction ();
        if (sceneManager != null) {
            sceneManager.ClearRequiredGroups();
            if (requiredGroups != null) {
                for (int i = 0; i < requiredGroups.Length; i++) {
                    sceneManager.AddRequiredGroup(requiredGroups[i]);
                }
            }
        }
	}


}
