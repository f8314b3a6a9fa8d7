using UnityEngine;
using System.Collections;

/// <summary>
/// Holds the managers of the game scene, wired in the scene, and reachable from everywhere.
/// </summary>
public class GlobalFarmManagers : MonoBehaviour
{
    public static GlobalFarmManagers instance = null;

    public PlayerManager playerManager;
    public FarmCamera farmCamera;
    public ActionAreaDatabase actionAreaDB;
    public Map map;
    public ActionButtonNFC actionButtonNFC;

    /// <summary>
    /// True once the game scene's managers are in place and the player has spawned.
    /// </summary>
    public static bool IsGameReady
    {
        get
        {
            if (instance == null || instance.playerManager == null)
            {
                return false;
            }

            PlayerManager.SpawnedCharacterInfo player = instance.playerManager.GetCurrentActiveCharacter();
            return player != null && player.characterObject != null;
        }
    }

    /// <summary>
    /// Runs a coroutine on the managers of the game scene.
    /// </summary>
    public static Coroutine RunCoroutine(IEnumerator routine)
    {
        if (instance == null)
        {
            Debug.LogWarning("GlobalFarmManagers: no instance in the scene to run the coroutine on.");
            return null;
        }

        return instance.StartCoroutine(routine);
    }

    void Awake()
    {
        instance = this;

        Storage.Synchronize();
        PlayerProgression.LoadProgression();
        GameResources.LoadResources();
        if (actionAreaDB != null)
        {
            actionAreaDB.Initialize();
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
