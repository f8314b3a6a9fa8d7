/*
 * Keeps the list of character objects spawned for scanned toys and tracks which one is active.
 * Start waits frame by frame until ToySpawnManager.instance exists and then registers this manager
 * with it. OnCharacterToyScanned either activates the existing character for the toy type, or
 * instantiates PlayerPrefab, gives it the toy's avatar and adds it. If the active object has a
 * FarmPlayer, it is then placed and followed by the camera when a spawn location was given. The
 * previously active character is switched to AI, and StartingArea is entered.
 */
using System.Collections;
using System.Collections.Generic;
using Toys;
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public PlayerManager()
    {
        spawnedPlayers = new List<SpawnedCharacterInfo>();
    }

    public GameObject PlayerPrefab;
    public Transform[] PlayerSpawnPoints;
    public PlayerActionArea StartingArea;
    public FarmCamera FarmCamera;
    public List<SpawnedCharacterInfo> spawnedPlayers;
    private SpawnedCharacterInfo currentActivePlayer = null;

    IEnumerator Start()
    {
        while (ToySpawnManager.instance == null)
        {
            yield return null;
        }
        ToySpawnManager.instance.PlayerManager = this;
    }

    public SpawnedCharacterInfo GetClosestCharacter(Vector3 position)
    {
        // Returns null for an empty list. Ties keep the earlier entry, because only a strictly
        // smaller distance replaces it.
        if (spawnedPlayers.Count == 0)
            return null;

        int closestIndex = 0;
        float closestDistance = Vector3.Distance(spawnedPlayers[0].characterObject.transform.position, position);
        for (int i = 0; i < spawnedPlayers.Count; i++)
        {
            float distance = Vector3.Distance(spawnedPlayers[i].characterObject.transform.position, position);
            if (distance < closestDistance)
            {
                closestIndex = i;
                closestDistance = distance;
            }
        }
        return spawnedPlayers[closestIndex];
    }

    public SpawnedCharacterInfo GetCurrentActiveCharacter()
    {
        return currentActivePlayer;
    }

    public void SetCurrentActiveCharacter(ToyType toyType)
    {
        var player = GetPlayerWithCharacter(toyType);

        // An unknown toy type clears the active character instead of keeping the previous one.
        if (player != null)
        {
            currentActivePlayer = player;
        }
        else
        {
            currentActivePlayer = null;
        }
    }
    private SpawnedCharacterInfo GetPlayerWithCharacter(ToyType toyType)
    {
        for (int i = 0; i < spawnedPlayers.Count; i++)
        {
            // Returns the first entry of that type; OnCharacterToyScanned adds a type only when it
            // has no entry yet.
            if (spawnedPlayers[i].characterType == toyType)
            {
                return spawnedPlayers[i];
            }
        }
        return null;
    }

    public void OnCharacterToySpawned(ToyType type, GameObject character)
    {
        var info = new SpawnedCharacterInfo(type, character);
        spawnedPlayers.Add(info);
        // The newly added character becomes active at once.
        currentActivePlayer = info;
    }

    public void OnCharacterToyScanned(ToyType toyType, GameObject characterToyPrefab, Transform spawnLocation = null)
    {
        SpawnedCharacterInfo playerWithCharacter = GetPlayerWithCharacter(toyType);
        SpawnedCharacterInfo oldCharacter = currentActivePlayer;
        if (playerWithCharacter == null)
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            // The position comes from the explicit spawnLocation if given, else from a random
            // spawn point (with three points, Range(0, 3) picks index 0 to 2), else the world
            // origin with no rotation.
            if (spawnLocation == null)
            {
                if (PlayerSpawnPoints != null && PlayerSpawnPoints.Length > 0)
                {
                    Transform transform = this.PlayerSpawnPoints[UnityEngine.Random.Range(0, this.PlayerSpawnPoints.Length)];
                    position = transform.position;
                    rotation = transform.rotation;
                }
            }
            else
            {
                position = spawnLocation.position;
                rotation = spawnLocation.rotation;
            }

            GameObject gameObject = Instantiate(PlayerPrefab, position, rotation);
            var playerAvatar = gameObject.GetComponent<RenvoVex.PlayerAvatar>();
            if (playerAvatar != null)
            {
                playerAvatar.Select(characterToyPrefab);
            }

            SpawnedCharacterInfo spawnedPlayer = new SpawnedCharacterInfo(toyType, gameObject);
            spawnedPlayers.Add(spawnedPlayer);
            currentActivePlayer = spawnedPlayer;
        }
        else
        {
            currentActivePlayer = playerWithCharacter;
        }

        if (currentActivePlayer == null)
            return;

        var player = currentActivePlayer.characterObject.GetComponent<FarmPlayer>();
        if (player == null)
            return;

        // Placement and camera retargeting happen only for an explicit spawn location; otherwise
        // the position and camera targets stay as they were.
        if (spawnLocation != null)
        {
            player.PlayerSpawned(spawnLocation.position);
            this.FarmCamera.Targets = new FarmCamera.CameraTarget[]
            {
                new FarmCamera.CameraTarget(currentActivePlayer.characterObject.transform, 1f)
            };
        }

        // The character that was active before the scan is handed to AI once a different one takes
        // control.
        if (oldCharacter != null && oldCharacter != currentActivePlayer)
        {
            var oldPlayer = oldCharacter.characterObject.GetComponent<FarmPlayer>();
            if (oldPlayer != null)
                oldPlayer.EnableAI();
        }

        if (StartingArea != null)
        {
            StartingArea.EnterArea(false);
        }
    }

    [System.Serializable]
    public class SpawnedCharacterInfo
    {
        public SpawnedCharacterInfo(ToyType type, GameObject character)
        {
            this.characterType = type;
            this.characterObject = character;
        }

        public ToyType characterType;

        public GameObject characterObject;
    }
}
