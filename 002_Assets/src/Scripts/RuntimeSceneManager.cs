using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads and unloads the scene groups of the game (one additive scene per group, named after the group).
/// The required groups stay loaded besides the groups asked for by the areas.
/// </summary>
public class RuntimeSceneManager : MonoBehaviour
{
    private const string RootGroupName = "root";

    [Tooltip("The groups that stay loaded, loaded when the game scene starts.")]
    [SerializeField]
    private List<string> requiredGroups = new List<string>();

    private List<string> requestedGroups = new List<string>();
    private List<string> loadedGroups = new List<string>();
    private List<Action> pendingCallbacks = new List<Action>();

    private bool updateRequested;
    private bool unloadRequested;

    private GameObject player;
    private Camera playerCamera;

    public bool IsLoadingOrUnloading { get; private set; }

    void Awake()
    {
        if (requiredGroups.Count > 0)
        {
            RequestUpdate(false);
        }
    }

    public void SetPlayer(GameObject player)
    {
        this.player = player;
    }

    public void SetCamera(Camera camera)
    {
        playerCamera = camera;
    }

    /// <summary>
    /// Adds a group that stays loaded, and loads it if it isn't yet.
    /// </summary>
    public void AddRequiredGroup(string groupName)
    {
        if (!string.IsNullOrEmpty(groupName) && !requiredGroups.Contains(groupName))
        {
            requiredGroups.Add(groupName);
            RequestUpdate(false);
        }
    }

    /// <summary>
    /// Clears the groups that stay loaded; groups no longer needed are unloaded on the next update.
    /// </summary>
    public void ClearRequiredGroups()
    {
        requiredGroups.Clear();
    }

    /// <summary>
    /// Loads the given groups and the required groups, unloads the other groups it loaded, then calls onDone.
    /// </summary>
    public void UpdateAndLoadGroups(Action onDone, List<string> groups)
    {
        requestedGroups.Clear();
        if (groups != null)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (!string.IsNullOrEmpty(groups[i]) && !requestedGroups.Contains(groups[i]))
                {
                    requestedGroups.Add(groups[i]);
                }
            }
        }

        if (onDone != null)
        {
            pendingCallbacks.Add(onDone);
        }

        RequestUpdate(true);
    }

    private void RequestUpdate(bool unload)
    {
        unloadRequested |= unload;
        updateRequested = true;

        if (!IsLoadingOrUnloading)
        {
            IsLoadingOrUnloading = true;
            StartCoroutine(UpdateGroupsRoutine());
        }
    }

    private bool IsGroupLoaded(string groupName)
    {
        return groupName == RootGroupName || loadedGroups.Contains(groupName) || SceneGroup.FindGroup(groupName) != null;
    }

    private IEnumerator UpdateGroupsRoutine()
    {
        while (updateRequested)
        {
            // Gather the requests made in the same frame
            yield return null;

            updateRequested = false;
            bool unload = unloadRequested;
            unloadRequested = false;

            Action[] callbacks = pendingCallbacks.ToArray();
            pendingCallbacks.Clear();

            List<string> wantedGroups = new List<string>(requiredGroups);
            for (int i = 0; i < requestedGroups.Count; i++)
            {
                if (!wantedGroups.Contains(requestedGroups[i]))
                {
                    wantedGroups.Add(requestedGroups[i]);
                }
            }

            if (unload)
            {
                foreach (string groupName in loadedGroups.ToArray())
                {
                    if (!wantedGroups.Contains(groupName))
                    {
                        Debug.Log("[RuntimeSceneManager] Unloading group [" + groupName + "]");
                        KeepOutOfGroup(groupName);
                        loadedGroups.Remove(groupName);

                        AsyncOperation unloading = SceneManager.UnloadSceneAsync(groupName);
                        if (unloading != null)
                        {
                            yield return unloading;
                        }
                    }
                }
            }

            for (int i = 0; i < wantedGroups.Count; i++)
            {
                string groupName = wantedGroups[i];
                if (!IsGroupLoaded(groupName))
                {
                    Debug.Log("[RuntimeSceneManager] Loading group [" + groupName + "]");
                    AsyncOperation loading = SceneManager.LoadSceneAsync(groupName, LoadSceneMode.Additive);
                    if (loading != null)
                    {
                        loadedGroups.Add(groupName);
                        yield return loading;
                    }
                    else
                    {
                        Debug.LogWarning("[RuntimeSceneManager] Unable to load group [" + groupName + "]");
                    }
                }
            }

            for (int i = 0; i < callbacks.Length; i++)
            {
                callbacks[i]();
            }
        }

        IsLoadingOrUnloading = false;
    }

    // The player and the camera must not be unloaded along with a group they were attached to.
    private void KeepOutOfGroup(string groupName)
    {
        SceneGroup group = SceneGroup.FindGroup(groupName);
        if (group == null)
        {
            return;
        }

        if (player != null)
        {
            DetachFromGroup(player.transform, group.transform);
        }

        if (playerCamera != null)
        {
            DetachFromGroup(playerCamera.transform, group.transform);
        }
    }

    private void DetachFromGroup(Transform target, Transform groupRoot)
    {
        for (Transform parent = target.parent; parent != null; parent = parent.parent)
        {
            if (parent == groupRoot)
            {
                // Parenting to this manager moves it into the game scene, which stays loaded
                target.SetParent(transform, true);
                target.SetParent(null, true);
                return;
            }
        }
    }
}
