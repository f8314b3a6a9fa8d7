/*
 * Counts down timeLeft seconds, then consumes one define on the Nemie on this object and removes
 * only this component.
 */
using UnityEngine;

public class RemoveNemieDefine : MonoBehaviour {

    private Nemie nemie;

    public float timeLeft = 6f;

    public string define = string.Empty;

    private void Start() {
        nemie = GetComponent<Nemie>();
    }

    private void Update() {
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f) {
            if (nemie != null && !string.IsNullOrEmpty(define)) {
                nemie.ConsumeDefine(define);
            }
            Object.Destroy(this);
        }
    }
}
