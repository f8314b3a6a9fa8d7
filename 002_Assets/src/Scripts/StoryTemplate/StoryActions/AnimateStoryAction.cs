using UnityEngine;

/// <summary>
/// Story action for handling animations transitions for the actors.
/// </summary>
public class AnimateStoryAction : StoryAction
{
    #region Variables

    /// <summary>
    /// The animator component to animate.
    /// </summary>
    public Animator actorAnimator;

    /// <summary>
    /// Or asign the object to play the animation on.
    /// </summary>
    public GameObject actorObject;

    /// <summary>
    /// The parameter update array.
    /// </summary>
    public ParameterUpdate[] paramUpdates;

    /// <summary>
    /// Tracks if the animation is triggered.
    /// </summary>
    private bool triggered;

    /// <summary>
    /// Type of parameter to update.
    /// </summary>
    public enum ParamType
    {
        Trigger,
        Boolean,
        Integer,
        Float
    }

    /// <summary>
    /// Class used for handling parameter update.
    /// </summary>
    [System.Serializable]
    public class ParameterUpdate
    {
        public ParamType paramType;
        public string paramName = string.Empty;
        public bool paramBool;
        public int paramInt;
        public float paramFloat;
        public bool resetParam;

        /// <summary>
        /// Applies the parameter update to the given animator.
        /// </summary>
        /// <param name="animator">The animator to update.</param>
        public void Apply(Animator animator)
        {
            switch (paramType)
            {
                case ParamType.Trigger:
                    animator.SetTrigger(paramName);
                    break;

                case ParamType.Boolean:
                    animator.SetBool(paramName, paramBool);
                    break;

                case ParamType.Integer:
                    animator.SetInteger(paramName, paramInt);
                    break;

                case ParamType.Float:
                    animator.SetFloat(paramName, paramFloat);
                    break;
            }
        }

        /// <summary>
        /// Resets the parameter update in the specified animator if neccessary.
        /// </summary>
        /// <param name="animator">The animator to reset.</param>
        public void Reset(Animator animator)
        {
            // Only entries marked with resetParam touch the animator on deinitialization. Any
            // other value applied by Apply stays in place.
            if (resetParam)
            {
                // Warnings are off only for these calls, so resetting a parameter the controller
                // lacks logs nothing. They are switched back on right after.
                animator.logWarnings = false;
                switch (paramType)
                {
                    case ParamType.Trigger:
                        animator.ResetTrigger(paramName);
                        break;

                    case ParamType.Boolean:
                        // The bool is reset to the inverse of the applied value, not to a stored
                        // earlier value. For example, applying true resets to false, even if it
                        // was already true before.
                        animator.SetBool(paramName, !paramBool);
                        break;

                    case ParamType.Integer:
                        // Integers and floats always return to zero, whatever they held before
                        // Apply.
                        animator.SetInteger(paramName, 0);
                        break;

                    case ParamType.Float:
                        animator.SetFloat(paramName, 0.0f);
                        break;
                }
                animator.logWarnings = true;
            }
        }
    }

    #endregion

    /// <summary>
    /// Gets the color used in the story scheme.
    /// </summary>
    public override Color SchemeColor
    {
        get { return new Color(0.46f, 0.11f, 1f); }
    }

    /// <summary>
    /// Called at start by unity, we'll grab the animator from our own children in case neither animator nor actor object is defined.
    /// </summary>
    private void Start()
    {
        // try to find the animator in children
        if (actorAnimator == null && actorObject == null)
        {
            // This is a fallback only when neither field is set. If actorObject is set, the lookup
            // waits until ExecuteAction.
            actorAnimator = gameObject.GetComponentInChildren<Animator>();
        }
    }

    /// <summary>
    /// Initializes story action, currently called when the parent state gets initialized.
    /// </summary>
    /// <param name="repeated">If this action is a repeated one or not.</param>
    public override void InitializeAction(bool repeated)
    {
        
    }

    /// <summary>
    /// Called when this action should be executed.
    /// </summary>
    public override void ExecuteAction()
    {
        // get animator if needed
        if (actorAnimator == null && actorObject != null)
        {
            // The found animator is cached and kept across deinitialization.
            actorAnimator = actorObject.GetComponentInChildren<Animator>();
            if (actorAnimator == null)
            {
                Debug.LogError("AnimateAction actor need Animator component. None was find on the actor object.", this);
            }
        }

        // start parameter updates in the animator if we have one
        if (actorAnimator != null)
        {
            // Updates apply in array order, so a later entry for the same parameter overwrites an
            // earlier one.
            foreach (ParameterUpdate param in paramUpdates)
            {
                param.Apply(actorAnimator);
            }
        }
        else
        {
            Debug.LogError("AnimateStoryAction doesn't have any Animator or Actor with Animator set.", this);
        }

        // The action is marked done even when no animator was found, so the story moves past a
        // misconfigured action.
        triggered = true;
    }

    /// <summary>
    /// Evaluates if this story action is done with it's task.
    /// </summary>
    /// <returns>True if this story action is done, false otherwise.</returns>
    public override bool IsActionDone()
    {
        return triggered;
    }

    /// <summary>
    /// Called when this story action should be reset and deinitialized to initial state.
    /// </summary>
    public override void DeinitializeAction(bool reset = false)
    {
        // reset animator to initial state based on our provided parameter updates
        if (actorAnimator != null)
        {
            // Reset runs only on an animator that was resolved, whether by assignment, by Start,
            // or by an earlier execute.
            foreach (ParameterUpdate param in paramUpdates)
            {
                param.Reset(actorAnimator);
            }
        }
        
        triggered = false;

        base.DeinitializeAction(reset);
    }
}
