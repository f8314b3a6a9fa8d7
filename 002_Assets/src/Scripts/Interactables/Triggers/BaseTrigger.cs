/*
 * Trigger runs the subclass action; IsTriggerDone reports whether it has finished.
 */
using UnityEngine;

public abstract class BaseTrigger : MonoBehaviour
{
    protected abstract void OnTriggered();

    public void Trigger()
    {
        OnTriggered();
    }

    public abstract bool IsTriggerDone();
}
