/*
 * On Start, cross-fades an Animator to the named state at a random normalized start time between
 * offsetMin and offsetMax. It uses the assigned Animator, or else the first one found in children.
 */
using UnityEngine;

public class AnimatorStartOffset : MonoBehaviour {

    public Animator animator;
    public string newStateName = "idle";
    public int newStateLayer;
    public float transitionDuration;
    public float offsetMin;
    public float offsetMax = 1;

    // Use this for initialization
    private void Start () {
        if (animator == null)
            animator = GetComponentInChildren<Animator>();
        if (animator)
            animator.CrossFade(newStateName, transitionDuration, newStateLayer, Random.Range(offsetMin,offsetMax));
    }
}
