/*
 * Writes a random index into dinoNames to indexVariable, leaving out the value held in
 * skipIndexVariable when one is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomDinoIndexStoryAction : SimpleStoryAction
{
    public IntStoryVariable skipIndexVariable;
    public IntStoryVariable indexVariable;
    public string[] dinoNames;

    public override void ExecuteAction()
    {
        base.ExecuteAction();

        int skipIndex = -1;
        if (skipIndexVariable != null) {
            skipIndex = skipIndexVariable.value;
        }

        if (indexVariable != null) {
            
            List<int> indecies = new List<int>();
            
            for (int i = 0; i < dinoNames.Length; i++) {
                if (skipIndex != i) {
                    indecies.Add(i);
                }
            }

            // If every index was skipped, the code falls back to any index. For example, one name
            // with skip 0 still yields 0. With no names, Random.Range(0, 0) returns 0.
            if (indecies.Count > 0) {
                indexVariable.value = Utility.Random(indecies);
            } else {
                indexVariable.value = Random.Range(0, dinoNames.Length);
            }
        }
    }

    /// <summary>
    /// Returning true reports an error. A missing indexVariable counts as one, as do the base
    /// checks.
    /// </summary>
    public override bool EvaluateErrors()
    {
        if (base.EvaluateErrors()) {
            return true;
        }

        if (indexVariable == null) {
            return true;
        }

        return false;
    }
}
