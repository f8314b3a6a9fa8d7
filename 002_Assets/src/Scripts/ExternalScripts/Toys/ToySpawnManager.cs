using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Toys;
using System;

/// <summary>
/// Spawn manager. Instantiate objects based on Toy Logic.
/// </summary>
public class ToySpawnManager : RalvonexNFC
{
    /// <summary>
    /// Set by the first ToySpawnManager to wake and cleared only when that one is destroyed.
    /// </summary>
    public static ToySpawnManager instance;
    
    /// <summary>
    /// The player manager handles the storage of the player's current State (respawn points, maximum health etc)
    /// </summary>
    public PlayerManager PlayerManager;
    
    /// <summary>
    /// This is a path to the text assert which contains the Toy data, in a comma seperted format most popular with the cool kids
    /// IMPORTANT NOTE: To add extra offline toy ID files, add their path here
    /// </summary>
    public string[] offlineToyDatabaseFiles;

    public GameObject SpawnEffect;
    
    /// <summary>
    /// The total Maximum spawn limit is 50
    /// </summary>
    public int TotalSpawnLimit = 50;

    /// <summary>
    /// Holds scans in arrival order, with unknown excluded. They accumulate until PopScannedToy
    /// removes them.
    /// </summary>
    List<Toys.ToyType> scannedToys = new List<Toys.ToyType>();

    /// <summary>
    /// A list containing all the available toy types.
    /// </summary>
    public List<NFCToyType> ToyTypes = new List<NFCToyType>();

    /// <summary>
    /// The spawned objects, grouped by toy type.
    /// </summary>
    public Dictionary<Toys.ToyType, SpawnCollection> SpawnedToys = new Dictionary<Toys.ToyType, SpawnCollection>();

    /// <summary>
    /// An available toy type.
    /// </summary>
    [Serializable]
    public class NFCToyType
    {
        public Toys.ToyType type;
        public GameObject toyPrefab;
        public AudioClip spawnSound;
        public Sprite icon;
        public string shortName = "???";
        public Transform spawnLocation;

        /// <summary>
        /// True only for types in ToyHelper.PlayableCharacters.
        /// </summary>
        public bool isCharacter
        {
            get
            {
                return ToyHelper.IsToyCharacter(type);
            }
        }
    }

    /// <summary>
    /// Wrapper class container for a the Toytype <--> GameObject pair. The GameObject is the result instantiated from the ToyType
    /// </summary>
    public class SpawnCollection
    {
        /// <summary>
        /// Holds each object at most once. Destroyed objects must be taken out with Remove before
        /// GetClosest runs, because it reads each transform.
        /// </summary>
        public List<GameObject> Spawned = new List<GameObject>();


        public int Count
        {
            get
            {
                return Spawned.Count;
            }
        }

        public void Remove(GameObject gameObject)
        {
            if (Spawned.Contains(gameObject))
                Spawned.Remove(gameObject);
        }

        /// <summary>
        /// Add the specified gameObject.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        public void Add(GameObject gameObject)
        {
            if (!Spawned.Contains(gameObject))
                Spawned.Add(gameObject);
        }


        public GameObject GetClosest(Vector3 position)
        {
            if (Count > 0)
            {
                // Squared distances order the same as distances without a square root. On a tie,
                // the earlier object wins.
                float closestClass = Vector3.SqrMagnitude(Spawned[0].transform.position - position);
                int closestIndex = 0;

                for (int i = 0; i < Count; i++)
                {
                    float distance = Vector3.SqrMagnitude(Spawned[i].transform.position - position);
                    if (distance < closestClass)
                    {
                        closestClass = distance;
                        closestIndex = i;
                    }
                }

                return Spawned[closestIndex];
            }

            return null;
        }
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// Gets a list of all character toys
    /// </summary>
    /// <value>The character toys.</value>
    public string[] CharacterToys
    {
        get
        {
            List<string> characters = new List<string>();
            for (int i = 0; i < ToyTypes.Count; i++)
            {
                // Names come from the enum through GetCharacterName, e.g. bee becomes Bee.
                if (ToyTypes[i].isCharacter)
                    characters.Add(ToyHelper.GetCharacterName(ToyTypes[i].type));
            }

            return characters.ToArray();
        }
    }

    /// <summary>
    /// Monobehaviour Start(). Wait for the player manager to load in the scene and spawn toy player
    /// </summary>
    IEnumerator Start()
    {
        // PlayerManager may be assigned after Start begins, so the bee is selected only once it is
        // set.
        while (PlayerManager == null)
        {
            yield return null;
        }

        // SpawnToyType only acts on character types, so this selects the bee as a character and
        // needs a bee entry in ToyTypes.
        SpawnToyType(Toys.ToyType.bee);
    }


    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    } 

    /// <summary>
    /// Get a toy type from the specified Toys.ToyType enum.
    /// </summary>
    /// <param name="type">Toys.ToyType from NFC.</param>
    /// <returns></returns>
    public NFCToyType GetToyInformation(Toys.ToyType type)
    {
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
                return ToyTypes[i];
        }

        return null;
    }

    /// <summary>
    /// Sets the toy spawning parameters, following naive code that will break once we add more animals.
    /// </summary>
    /// <param name="type">Toys.ToyType of the toy to define animalSpawnLocation for</param>
    /// <param name="spawnLocation">Spawn location.</param>
    public void SetToySpawningParameters(Toys.ToyType type, Transform spawnLocation)
    {
        // Only the first matching entry is updated; this behaves the same as
        // SetAnimalSpawnLocation.
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
            {
                ToyTypes[i].spawnLocation = spawnLocation;
                return;
            }
        }
    }

    /// <summary>
    /// Sets a custom animal spawn location. Will use the current position of the character toy is animalSpawnLocation not specified
    /// </summary>
    /// <param name="type">Type of the toy</param>
    /// <param name="location">Transform of the custom animalSpawnLocation</param>
    public void SetAnimalSpawnLocation(Toys.ToyType type, Transform location)
    {
        for (int i = 0; i < ToyTypes.Count; i++)
        {
            if (ToyTypes[i].type == type)
            {
                ToyTypes[i].spawnLocation = location;
                return;
            }
        }
    }

    /// <summary>
    /// Determines the location to spawn the given toy at
    /// If a location is specified the object will be instantiated at that location
    /// Otherwise, try default to a position a few meters in front of the current player
    /// </summary>
    /// <param name="toyPrefab">The prefab needed to instantiate</param>
    /// <param name="spawnLocation">The location to instantiate at</param>
    /// <param name="spawnSound">Sound of spawning, if needed</param>
    /// <returns></returns>
    GameObject InstantiateToy(GameObject toyPrefab, Transform spawnLocation, AudioClip spawnSound = null)
    {
        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;

        // Fallback order: the given transform, then 3 units ahead of and 1 above the active
        // player, then the same offset from the character closest to the main camera, then 2 ahead
        // of and 1 above the camera. Only a given transform sets rotation. Camera.main must exist
        // for the last two cases.
        if (spawnLocation != null)
        {
            position = spawnLocation.position;
            rotation = spawnLocation.rotation;
        }
        else
        {
            if (RenvoVex.PlayerOwner.currentActivePlayer != null)
            {
                Transform playerLocation = RenvoVex.PlayerOwner.currentActivePlayer.transform;
                position = playerLocation.position + (playerLocation.forward * 3.0f) + new Vector3(0, 1, 0);
            }
            else
            {
                PlayerManager.SpawnedCharacterInfo playerInfo = this.PlayerManager.GetClosestCharacter(Camera.main.transform.position);
                if (playerInfo != null)
                {
                    Transform playerLocation = playerInfo.characterObject.transform;
                    position = playerLocation.position + (playerLocation.forward * 3.0f) + new Vector3(0, 1, 0);
                }
                else
                {
                    Transform cameraLocation = Camera.main.transform;
                    position = cameraLocation.position + (cameraLocation.forward * 2.0f) + Vector3.up;
                }
            }
        }


        GameObject newToy = GameObject.Instantiate(toyPrefab, position, rotation);

        if (SpawnEffect != null)
        {
            GameObject effect = GameObject.Instantiate(SpawnEffect, position, Quaternion.identity);
            // Parented so the effect is destroyed with the toy.
            effect.transform.parent = newToy.transform;
        }

        // The sound plays only if the prefab has an AudioSource.
        if (spawnSound != null && newToy.GetComponent<AudioSource>() != null)
        {
            newToy.GetComponent<AudioSource>().PlayOneShot(spawnSound);
        }

        return newToy;
    }

    /// <summary>
    /// Spawn the specified toy with the given data.
    /// </summary>
    protected void SpawnToy(GameObject toyPrefab, Transform spawnLocation, Toys.ToyType type = ToyType.unknown, AudioClip spawnSound = null)
    {
        bool canSpawn = false;

        //If we haven't spawned this ToyType yet (controller, umbrella, etccc) we spawn it and increment the spawn count for this toytype
        //If we already have spawned this toy type, check the current count and notify the closest spawned one that it was scanned again
        if (SpawnedToys.ContainsKey(type))
        {
            int spawnTypeCount = SpawnedToys[type].Count;
            // The limit counts per toy type, not across all types. At the limit nothing spawns;
            // instead, the existing toy nearest the active player gets OnToyScanned, so an active
            // player must exist. Example: with a limit of 50, the 51st scan of a type only
            // notifies.
            if (spawnTypeCount < TotalSpawnLimit)
            {
                canSpawn = true;
            }
            else
            {
                GameObject gameObject = SpawnedToys[type].GetClosest(RenvoVex.PlayerOwner.currentActivePlayer.transform.position);
                NFCToyBase toyBase = gameObject.GetComponent<NFCToyBase>();
                if (toyBase == null)
                    return;

                toyBase.OnToyScanned();
            }
        }
        else
        {
            canSpawn = true;
            // Calls that omit type all share the unknown collection.
            SpawnedToys.Add(type, new SpawnCollection());
        }

        if (canSpawn)
        {
            GameObject toy = InstantiateToy(toyPrefab, spawnLocation, spawnSound);
            SpawnedToys[type].Add(toy);
        }
    }

    /// <summary>
    /// Gets the toys of a specific Toys.ToyType
    /// </summary>
    /// <returns>The toys of type.</returns>
    /// <param name="type">Toys.ToyType to search for</param>
    public GameObject[] GetToysOfType(ToyType type)
    {
        // Returns null rather than an empty array for a type never spawned; otherwise returns a
        // copy of the list.
        if (!SpawnedToys.ContainsKey(type))
            return null;

        SpawnCollection collection = SpawnedToys[type];
        return collection.Spawned.ToArray();
    }

    /// <summary>
    /// Tries to find a match in the list of valid NFCToyTypes (is specified in the inspector) and will attempt
    /// to spawn the ToyType if it finds a match. If the type is a character, though, will select the character as the current
    /// PlayerOwner should be updated
    /// </summary>
    /// <param name="type"></param>
    public void SpawnToyType(ToyType type)
    {
        if (type == ToyType.unknown)
            return;

        for (int i = 0; i < ToyTypes.Count; i ++)
        {
            // Only character types act here, so a matching non-character entry spawns nothing.
            // Every matching entry is handled.
            if (ToyTypes[i].type != type)
                continue;
            
            if (ToyTypes[i].isCharacter)
            {
                if (ToyTypes[i].toyPrefab == null)
                {
                    Debug.Log("Can't select avatar that doesn't exist (is null)");
                    return;
                }

                PlayerManager.OnCharacterToyScanned(ToyTypes[i].type, ToyTypes[i].toyPrefab, ToyTypes[i].spawnLocation);
            }
        }
    }

    /// <summary>
    /// Custom implementation of the RalvonexNFC base handler
    /// </summary>
    /// <param name="ev"></param>
    protected override void OnNFCInput(ScanEvent ev)
    {
        ToyType toyType = ev.toyType;

        // Unknown scans are dropped, so unknown from PopScannedToy always means the list was
        // empty.
        if (toyType != Toys.ToyType.unknown)
            scannedToys.Add(toyType);
    }

    public bool PollScannedToys()
    {
        return scannedToys.Count > 0;
    }

    public ToyType PopScannedToy(bool remove = true)
    {
        if (scannedToys.Count > 0)
        {
            ToyType toyType = scannedToys[0];

            // With remove false, this only peeks at the oldest scan.
            if (remove)
                scannedToys.RemoveAt(0);

            return toyType;
        }

        return Toys.ToyType.unknown;
    }
}
