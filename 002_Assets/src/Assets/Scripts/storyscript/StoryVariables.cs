/*
 * Story variables are components found by GameObject name. The int variable, with its serializable
 * Condition and Assignment helpers, lets inspector data compare and change these ints, and
 * SetVariableBehaviour sets one from a string. FindVariable searches the scene on each call and
 * returns the first name match or null. SetVariableBehaviour caches its lookup once it succeeds.
 */
using UnityEngine;

/*
 * Custom variables are Unity "MonoBehaviours" that only hold a variable.
 * Custom variables can be accessed by the StoryCondition and StoryAction.
 */
public abstract class StoryVariable : MonoBehaviour
{
    public abstract object GetValue();

    public abstract bool SetValue(object val);

    public static StoryVariable FindVariable(string variableName)
    {
        // This scans every loaded object of the type on each call. If several share a name, the
        // result is whichever the search returns first.
        var vars = FindObjectsOfType<StoryVariable>();
        for (int i = 0; i < vars.Length; i++)
        {
            if (vars[i].name == variableName)
            {
                return vars[i];
            }
        }

        return null;
    }

    public static T FindVariable<T>(string variableName) where T : StoryVariable
    {
        var vars = FindObjectsOfType<T>();
        for (int i = 0; i < vars.Length; i++)
        {
            if (vars[i].name == variableName)
            {
                return vars[i];
            }
        }

        return null;
    }
}

// A variable that evals itself as an object
public class GameObjectVariable : StoryVariable
{
    [SerializeField]
    private GameObject value = null;

    /// <summary>
    /// Setting a new object through Value or SetValue clears SpawnAction, so to keep both, assign
    /// Value first and SpawnAction after.
    /// </summary>
    public GameObject Value
    {
        get
        {
            return this.value;
        }
        set
        {
            this.value = value;
            this.SpawnAction = null;
        }
    }

    public SpawnStoryAction SpawnAction { get; set; }

    public override object GetValue()
    {
        return this.value;
    }

    /// <summary>
    /// Anything that is not a GameObject, including null, fails the type test, returns false and
    /// leaves the value unchanged.
    /// </summary>
    public override bool SetValue(object val)
    {
        if(val is GameObject)
        {
            this.value = val as GameObject;
            this.SpawnAction = null;
            return true;
        }

        return false;
    }
}

// A variable that evals itself as an integer
public class IntStoryVariable : StoryVariable
{
    [Tooltip("The value of the variable.")]
    public int value = 0;

    /// <summary>
    /// Gets a value indicating if the internal value is greater than 0.
    /// </summary>
    public bool IsTrue
    {
        get
        {
            return this.value > 0;
        }
    }

    /// <summary>
    /// Gets a value indicating if the internal value is 0 or less.
    /// </summary>
    public bool IsFalse
    {
        get
        {
            return this.value <= 0;
        }
    }

    /// <summary>
    /// Sets "1" to the internal value
    /// </summary>
    public void SetTrue()
    {
        this.SetBool(true);
    }

    /// <summary>
    /// Sets "0" to the internal value
    /// </summary>
    public void SetFalse()
    {
        this.SetBool(false);
    }

    /// <summary>
    /// Sets "1" or "0" to the internal value
    /// </summary>
    /// <param name="state">True or false</param>
    public void SetBool(bool state)
    {
        this.value = state ? 1 : 0;
    }

    public override object GetValue()
    {
        return this.value;
    }

    /// <summary>
    /// Only a boxed int is accepted; a boxed long, float or string returns false without any
    /// conversion.
    /// </summary>
    public override bool SetValue(object val)
    {
        if (val != null && val is int)
        {
            this.value = (int)val;
            return true;
        }

        return false;
    }

    /// <summary>
    /// For the bitwise kinds, BitwiseAndAny is true when any bit of the comparand is set,
    /// BitwiseAnd when all of them are, and BitwiseAndNot when none are. A value of 6 against 4
    /// passes the first two and fails the last.
    /// </summary>
    public enum CompareTypes
    {
        EqualTo,
        LessThan,
        GreaterThan,
        LessThanOrEqual,
        GreaterThanOrEqual,
        BitwiseAndAny,
        BitwiseAnd,
        BitwiseAndNot,
        NotEqualTo
    }

    /// <summary>
    /// Compares variable against compareWithVariable's current value when that is set, and against
    /// compareValue otherwise. An unset variable makes IsTrue return false.
    /// </summary>
    [System.Serializable]
    public class Condition
    {
        [Tooltip("The variable to compare.")]
        public IntStoryVariable variable = null;

        [Tooltip("The type of comparison to perform.")]
        public CompareTypes compareType = IntStoryVariable.CompareTypes.EqualTo;

        [Tooltip("The variable to compare with.")]
        public IntStoryVariable compareWithVariable = null;

        [Tooltip("The value to compare with, unless a compare variable is set.")]
        public int compareValue = 0;

        /// <summary>
        /// Only the primary variable is required; the compare variable is optional.
        /// </summary>
        public bool VerifySetup()
        {
            return this.variable != null;
        }

        /// <summary>
        /// Gets the evaluation of this condition configured in this component.
        /// </summary>
        /// <returns>The resulting evaluation according to the setup.</returns>
        public bool IsTrue()
        {
            if (this.variable != null)
            {
                int compareAgainst = this.compareValue;
                if (this.compareWithVariable != null)
                {
                    compareAgainst = this.compareWithVariable.value;
                }

                switch (this.compareType)
                {
                    case CompareTypes.EqualTo:
                        return this.variable.value == compareAgainst;

                    case CompareTypes.LessThan:
                        return this.variable.value < compareAgainst;

                    case CompareTypes.GreaterThan:
                        return this.variable.value > compareAgainst;

                    case CompareTypes.LessThanOrEqual:
                        return this.variable.value <= compareAgainst;

                    case CompareTypes.GreaterThanOrEqual:
                        return this.variable.value >= compareAgainst;

                    // With a comparand of 0, BitwiseAndAny is always false, while BitwiseAnd and
                    // BitwiseAndNot are always true.
                    case CompareTypes.BitwiseAndAny:
                        return (this.variable.value & compareAgainst) != 0;

                    case CompareTypes.BitwiseAnd:
                        return (this.variable.value & compareAgainst) == compareAgainst;

                    case CompareTypes.BitwiseAndNot:
                        return (this.variable.value & compareAgainst) == 0;

                    case CompareTypes.NotEqualTo:
                        return this.variable.value != compareAgainst;

                    // An enum value outside the listed cases falls through to the false return
                    // below.
                    default:
                        break;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// RandomizeSet ignores setValue and intStoryVariable and draws from randomizeMinimum to
    /// randomizeMaximum inclusive. The bitwise kinds add bits, keep shared bits, or clear bits;
    /// BitwiseAndNot with 4 turns 7 into 3.
    /// </summary>
    public enum AssignTypes
    {
        Set,
        RandomizeSet,
        BitwiseOr,
        BitwiseAnd,
        BitwiseAndNot,
        Add,
        Subtract
    }

    [System.Serializable]
    public class Assignment
    {
        [Tooltip("The variable to assing to.")]
        public IntStoryVariable variable = null;

        [Tooltip("The type of assignment to be made.")]
        public AssignTypes assignType = IntStoryVariable.AssignTypes.Set;

        [Tooltip("The variable to set.")]
        public IntStoryVariable intStoryVariable = null;

        [Tooltip("The value to set, unless a variable has been set.")]
        public int setValue = 0;

        [Tooltip("The maximum randomize value.")]
        public int randomizeMaximum = 100;

        [Tooltip("The minimum randomize value.")]
        public int randomizeMinimum = 0;

        [Tooltip("If we avoid randomizing the current variable value.")]
        public bool dontRandomizeCurrent = false;

        /// <summary>
        /// Besides reporting whether the target variable is set, this repairs an inverted random
        /// range in place by raising the maximum to the minimum, so RandomizeSet then always yields
        /// that single value.
        /// </summary>
        public bool VerifySetup(UnityEngine.Object obj)
        {
            if (this.assignType == AssignTypes.RandomizeSet && this.randomizeMaximum < this.randomizeMinimum)
            {
                this.randomizeMaximum = this.randomizeMinimum;
                Debug.LogWarning("The randomize maximum value is higher than the randomize minimum value.", obj);
            }

            return this.variable != null;
        }

        public void Assign()
        {
            if (this.variable != null)
            {
                // When intStoryVariable is set, its current value replaces setValue as the operand
                // for every kind except RandomizeSet.
                int assignVal = this.setValue;
                if (this.intStoryVariable != null)
                {
                    assignVal = this.intStoryVariable.value;
                }

                switch (this.assignType)
                {
                    case AssignTypes.Set:
                        this.variable.value = assignVal;
                        break;

                    case AssignTypes.BitwiseOr:
                        this.variable.value |= assignVal;
                        break;

                    case AssignTypes.BitwiseAnd:
                        this.variable.value &= assignVal;
                        break;

                    case AssignTypes.BitwiseAndNot:
                        this.variable.value &= ~assignVal;
                        break;

                    // Add and Subtract use C#'s default unchecked int arithmetic, so results past
                    // the int limits wrap around.
                    case AssignTypes.Add:
                        this.variable.value += assignVal;
                        break;

                    case AssignTypes.Subtract:
                        this.variable.value -= assignVal;
                        break;

                    case AssignTypes.RandomizeSet:
                        // Equal bounds skip the random draw entirely.
                        if (this.randomizeMinimum == this.randomizeMaximum)
                        {
                            this.variable.value = this.randomizeMinimum;
                        }
                        else if (this.dontRandomizeCurrent && this.variable.value >= this.randomizeMinimum && this.variable.value <= this.randomizeMaximum)
                        {
                            // Randomize over one value less than the full range, leaving room to skip the current value
                            int newVal = UnityEngine.Random.Range(this.randomizeMinimum, this.randomizeMaximum);
                            // Values at or above the current one shift up by one to skip it
                            if (newVal >= this.variable.value)
                            {
                                newVal++;
                            }

                            // For range 1 to 5 with a current value of 3, the draw gives 1 to 4
                            // because Range excludes its upper int bound. 1 and 2 stay as drawn,
                            // while 3 and 4 become 4 and 5, so 1, 2, 4 and 5 are equally likely
                            // and 3 never appears.
                            this.variable.value = newVal;
                        }
                        else
                        {
                            // Integer Random.Range excludes its upper bound, hence the +1 so
                            // randomizeMaximum can be drawn. This branch also handles
                            // dontRandomizeCurrent when the current value lies outside the range.
                            this.variable.value = UnityEngine.Random.Range(this.randomizeMinimum, this.randomizeMaximum + 1);
                        }
                        break;


                    default:
                        Debug.LogWarning("Unable to execute variable set with unknown operation: " + this.assignType.ToString());
                        break;
                }
            }
        }
    }
}

// A component to set a custom variables value from a UnityEvent
public class SetVariableBehaviour : MonoBehaviour
{
	public string variableName;

	IntStoryVariable variable;

	/// <summary>
	/// An empty name skips the lookup, so the variable stays null and SetValue does nothing.
	/// </summary>
	void FindVariable()
	{
		if (!string.IsNullOrEmpty(this.variableName))
		{
			this.variable = StoryVariable.FindVariable<IntStoryVariable>(this.variableName);
		}
	}

	public void SetValue(string valueStr)
	{
		// Retries the lookup on each call until a variable is found, then reuses the cached
		// reference.
		if (this.variable == null)
		{
			this.FindVariable();
		}

		int val;
		// Text that does not parse as an int, such as "2.5" or an empty string, is ignored and the
		// value stays unchanged.
		if (this.variable != null && int.TryParse(valueStr, out val))
		{
			this.variable.value = val;
		}
	}

	/// <summary>
	/// Passes the event's data to the string overload for parsing.
	/// </summary>
	public void SetValue(Button.Event ev)
	{
		this.SetValue(ev.data);
	}
}
