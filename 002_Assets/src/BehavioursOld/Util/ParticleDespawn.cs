/*
 * Destroys its object on the first frame in which none of its child particle systems is playing,
 * or at once if it has none.
 */
using UnityEngine;

public class ParticleDespawn : MonoBehaviour {
    private ParticleSystem[] particleSystems;

	void Awake () {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }
	
	void Update () {
        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps.isPlaying)
                return;
        }

        Destroy(gameObject);
	}
}
