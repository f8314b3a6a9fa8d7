/*
 * Adds story variable checks and a busy cooldown in front of InteractableTrigger. An interaction
 * is refused while busy or when any requirement is false. Otherwise every assignment is applied,
 * and then the optional condition decides whether OnInteraction and the base trigger run.
 * OnInteraction starts the cooldown that Update counts down.
 */
using UnityEngine;

public class InteractableActivateCondition : InteractableTrigger
{
    public IntStoryVariable.Condition[] requirements;
    public IntStoryVariable.Assignment[] assignments;
    public BoolStoryCondition condition;
    public string animatorInteractTrigger = string.Empty;    // trigger to play when the item is interacted with
    public float busyTime = 2f;

    Animator animator;
    bool isBusy = false;
    float waitTimer = 0f;



    protected void Awake()
    {
        animator = GetComponent<Animator>();
    }

    protected void Update()
    {
        if (isBusy)
        {
            waitTimer -= Time.deltaTime;

            if (waitTimer <= 0f)
            {
                isBusy = false;
            }
        }

        // Update hides the base method, so this call keeps InteractableTrigger's child rescan and
        // the material reset timer running.
        base.Update();
    }

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (isBusy) { return false; }

        if (requirements != null && requirements.Length > 0)
        {
            foreach (var req in requirements)
            {
                if (!req.IsTrue()) { return false;  }
            }
        }

        // Assignments run before the condition is checked, so they are applied even when Activate
        // returns false, and the method still returns true then.
        for (int i = 0; i < assignments.Length; i++)
        {
            assignments[i].Assign();
        }

        if (condition != null)
        {
            if (condition.Activate(false))
            {
                OnInteraction();
                base.OnPlayerInteraction(playerObject, interactPos);
            }
        }
        else
        {
            OnInteraction();
            base.OnPlayerInteraction(playerObject, interactPos);
        }

        return true;
    }


    void OnInteraction()
    {
        isBusy = true;
        waitTimer = busyTime;

        if (!string.IsNullOrEmpty(animatorInteractTrigger))
        {
            // try to find an animator on myself or any children
            if (animator == null)
            {
                animator = this.GetComponentInChildren<Animator>();
            }

            if (animator != null)
            {
                animator.SetTrigger(animatorInteractTrigger);
            }
        }
    }
}
