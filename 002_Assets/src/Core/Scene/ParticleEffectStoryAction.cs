/*
 * Starts or stops a set of particle systems on execution and can put each back to the playing
 * state it had at initialization. InitializeAction records, per system, whether it was playing.
 * ExecuteAction plays all of them when enableOrDisable is true and stops them otherwise.
 * DeinitializeAction restores the recorded states when resetAtDeinitialize is set. The action is
 * done as soon as it has run.
 */
using UnityEngine;

public class ParticleEffectStoryAction : StoryAction {
    public ParticleSystem[]  particleSystems;
    /// <summary>
    /// Parallel to particleSystems by index. It is rebuilt at every initialization, so its length
    /// matches the array at that time.
    /// </summary>
    bool[]                  wasPlayingList;
    public bool             enableOrDisable;
    bool                    isTriggered;
    public bool             resetAtDeinitialize = true;

    public override void InitializeAction(bool repeated) {
        isTriggered = false;
        wasPlayingList = new bool[particleSystems.Length];
        for (int i=0;i<particleSystems.Length;i++) {
            bool wasPlaying = false;
            if (particleSystems[i] != null) {
                if (particleSystems[i].isPlaying) {
                    wasPlaying = true;
                }
            } else {
                Debug.LogWarning("ParticleEffectStoryAction has null particle system at index " + i, this);
            }
            wasPlayingList[i] = wasPlaying;
        }
    }

    public override void ExecuteAction() {
        for (int i=0;i<particleSystems.Length;i++) {
            if (particleSystems[i] == null) continue;
            if (enableOrDisable) {
                // The true argument also plays or stops child particle systems.
                particleSystems[i].Play(true);
            } else {
                particleSystems[i].Stop(true);
            }
        }
        isTriggered = true;
    }

    public override bool IsActionDone() {
        return isTriggered;
    }

    public override void DeinitializeAction(bool reset = false) {
        if (resetAtDeinitialize) {
            for (int i = 0; i < particleSystems.Length; i++) {
                if (particleSystems[i] == null) continue;
                if (wasPlayingList[i]) {
                    particleSystems[i].Play(true);
                } else {
                    particleSystems[i].Stop(true);
                }
            }
        }

        isTriggered = false;
        base.DeinitializeAction(reset);
    }
}
