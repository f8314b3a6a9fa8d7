using UnityEngine;

/// <summary>
/// When a collider tagged "Nemie" enters this trigger, calls NemieResetBouncing on its Nemie
/// component, passing returnInSecs.
/// </summary>
public class NemieResetTrigger : MonoBehaviour {

    public float returnInSecs = 0.5f;

    private void OnTriggerEnter(Collider collider) {
        if (collider.CompareTag("Nemie")) {
            Nemie component = collider.GetComponent<Nemie>();
            if (component != null) {
                component.NemieResetBouncing(returnInSecs);
            }
        }
    }
}
