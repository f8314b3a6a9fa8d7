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
        if (!useTapSequencer)
            CheckTaps(ref selfFocusCollider);
    }

    protected void Awake()
    {
        if (useTapSequencer)
            TapSequencer.instance.Add(this);
        else
            InvokeRepeating("CheckTapsSelf", 0f, 0f);
    }

    protected void OnDestroy()
    {
        if (!TapSequencer.exiting)
            TapSequencer.instance.Remove(this);
    }
}
