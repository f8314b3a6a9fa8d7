/*
 * Destroys a child object, found by name with Search under the active character's transform, at
 * most once per run. The flag is cleared on deinitialization.
 */
using UnityEngine;
public class RemoveItemStoryAction : StoryAction
{
    public string removeName;
    private bool isActionDone = false;

    public override void InitializeAction(bool repeated)
    {

    }

    public override void ExecuteAction()
    {
        if (!isActionDone)
        {
            PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            GameObject playerObject = playerInfo != null ? playerInfo.characterObject : null;

            Transform gObj = playerObject != null ? playerObject.transform.Search(removeName) : null;
            if (gObj != null)
            {
                GameObject.Destroy(gObj.gameObject);
            }

            // The flag is set whether or not anything was found, so the action never blocks. A
            // second ExecuteAction before deinitialization does not search again.
            isActionDone = true;
        }
    }

    public override bool IsActionDone()
    {
        return isActionDone;
    }

    public override void DeinitializeAction(bool reset = false)
    {
        base.DeinitializeAction(reset);
        isActionDone = false;
    }
}
