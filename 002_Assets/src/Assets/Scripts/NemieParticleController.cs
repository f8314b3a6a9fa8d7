/*
 * Turns one optional drag particle effect on and off from state callbacks. It is stopped at Awake
 * and on idle, and played when dragged, snapped or NFC-scanned.
 */
using UnityEngine;

public class NemieParticleController : MonoBehaviour {

    public ParticleSystem dragParticleEffect;

    private void Awake() {
        if (dragParticleEffect != null) {
            // Passing true also stops child particle systems, so nested effects start and stop
            // together.
            dragParticleEffect.Stop(true);
        }
    }

    private void Update() {
    }

    public void OnDragged() {
        if (dragParticleEffect != null) {
            dragParticleEffect.Play(true);
        }
    }

    public void OnIdle() {
        if (dragParticleEffect != null) {
            dragParticleEffect.Stop(true);
        }
    }

    public void OnNemieSnapped() {
        if (dragParticleEffect != null) {
            dragParticleEffect.Play(true);
        }
    }

    public void OnNFCScanned() {
        if (dragParticleEffect != null) {
            dragParticleEffect.Play(true);
        }
    }
}
