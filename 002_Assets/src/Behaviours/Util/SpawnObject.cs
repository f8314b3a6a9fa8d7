/*
 * Spawns one instance of prefab at Start and parents it to this object. It is placed at the
 * configured local offset or at the prefab's own local transform. Start records which of the
 * spawned particle systems play on awake and fades every ColorFadeInOut out. ResetObject later
 * restores both to that first state, so it only acts after Start has run.
 */
using UnityEngine;

public class SpawnObject : MonoBehaviour {
    public GameObject prefab;

    public Vector3 localPosition = Vector3.zero;
    public Vector3 localRotation = Vector3.zero;
    public Vector3 localScale = Vector3.one;

    // Use the local transformation already set up on the prefab (when spawning it)
    public bool usePrefabLocalOffset;

    private ParticleSystem[] particleSystems;
    private ColorFadeInOut[] colorFaders;
    /// <summary>
    /// One entry per particle system, saying whether it played on awake; the indices match
    /// particleSystems.
    /// </summary>
    private bool[] particlesEnabled;

    void Start()
    {
        if (prefab != null)
        {
            GameObject spawnedObj = Instantiate(prefab);
            PositionObject(spawnedObj);
            colorFaders = spawnedObj.GetComponentsInChildren<ColorFadeInOut>();
            for (int i = 0; i < colorFaders.Length; i++)
                colorFaders[i].FadeOut();
            particleSystems = spawnedObj.GetComponentsInChildren<ParticleSystem>();
            particlesEnabled = new bool[particleSystems.Length];
            for (int i = 0; i < particleSystems.Length; i++)
                particlesEnabled[i] = particleSystems[i].main.playOnAwake;
        }
    }

    void PositionObject(GameObject spawnedObj)
    {
        ScaleFadeInOut scaleFader = spawnedObj.GetComponent<ScaleFadeInOut>();

        // When the spawned object starts faded out through ScaleFadeInOut, neither branch writes
        // its scale, so the fader keeps control of it.
        bool skipScale = false;
        if (scaleFader != null && scaleFader.startFadedOut)
        {
            skipScale = true;
        }

        if (usePrefabLocalOffset)
        {
            // Assigning transform.parent keeps the world pose and recomputes the local values. The
            // prefab's local values are therefore read first and written back after parenting.
            Vector3 localPos = spawnedObj.transform.localPosition;
            Quaternion localRot = spawnedObj.transform.localRotation;
            Vector3 localScale = spawnedObj.transform.localScale;

            spawnedObj.transform.parent = transform;
            spawnedObj.transform.localPosition = localPos;
            spawnedObj.transform.localRotation = localRot;
            if (!skipScale)
            {
                spawnedObj.transform.localScale = localScale;
            }
        }
        else
        {
            spawnedObj.transform.parent = transform;
            spawnedObj.transform.localPosition = localPosition;
            spawnedObj.transform.localRotation = Quaternion.Euler(localRotation);
            if (!skipScale)
            {
                spawnedObj.transform.localScale = localScale;
            }
        }
    }

    public void ResetObject()
    {
        if (particleSystems != null)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (particleSystems[i] != null)
                {
                    // Destroyed particle systems are skipped. The others are started or stopped
                    // only when their playing state differs from the one recorded at Start.
                    if (particlesEnabled[i])
                    {
                        if (!particleSystems[i].isPlaying)
                            particleSystems[i].Play();
                    }
                    else
                    {
                        if (particleSystems[i].isPlaying)
                            particleSystems[i].Stop();
                    }
                }
            }
        }
        if (colorFaders != null)
        {
            for (int i = 0; i < colorFaders.Length; i++)
                colorFaders[i].FadeOut();
        }
    }
}
