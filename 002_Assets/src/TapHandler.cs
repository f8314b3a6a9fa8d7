/*
 * Base for input handlers that read the sequencer's shared touch state. By default each registers
 * with the shared TapSequencer in Awake, and the sequencer calls CheckTaps by priority. With
 * useTapSequencer off, the handler's own Update calls CheckTaps every frame with a private focus.
 */
using UnityEngine;

public abstract class TapHandler : MonoBehaviour
{
    private Collider selfFocusCollider;

    public bool paused;

    public bool useTapSequencer = true;

    public abstract bool CheckTaps(ref Collider focusedCollider);

    public abstract float tapPriority { get; }

    public TouchInfo touch
    {
        get { return TapSequencer.touch; }
    }

    public bool hasFocus
    {
        get { return TapSequencer.instance.focusedHandler == this; }
    }

    private void CheckTapsSelf()
    {
        // Read every frame here, but registration happens only in Awake, so set it before Awake.
        if (!useTapSequencer)
            CheckTaps(ref selfFocusCollider);
    }

    private void Update()
    {
        CheckTapsSelf();
    }

    protected void Awake()
    {
        TapSequencer sequencer = TapSequencer.instance;
        if (useTapSequencer)
            sequencer.Add(this);
    }

    protected void OnDestroy()
    {
        // Skipped on quit because reading instance after the sequencer is gone would create a new
        // one.
        if (!TapSequencer.exiting)
            TapSequencer.instance.Remove(this);
    }
}
