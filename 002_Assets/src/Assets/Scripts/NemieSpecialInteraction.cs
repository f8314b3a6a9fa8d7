/*
 * Chooses and starts a NemieBehaviour when the owning Nemie is interacted with. Each entry gives
 * letters used to gather other Nemies through Nemie.GetNemies, plus conditions on defines, letters
 * and acting alone. Without randomizeEntry, the first passing entry in array order wins. With it,
 * every passing entry is collected and one is drawn, weighted by its chance. A random behaviour
 * from the chosen entry is initialized with the owner and the gathered Nemies. If no entry passes,
 * a weighted draw among defaultBehaviours runs with no partners.
 */
using System.Collections.Generic;
using UnityEngine;

public class NemieSpecialInteraction : MonoBehaviour
{
    [System.Serializable]
    public class BehaviourEntry
    {
        public string nemieInteractionLetters;
        public bool requireAllLetters;
        public bool canDoAlone;
        public string[] onlyWithDefines;
        public string[] onlyWithoutDefines;
        public float chance;
        public NemieBehaviour[] availableBehaviours;
    }

    [System.Serializable]
    public class DefaultBehaviourEntry
    {
        public float chance;
        public NemieBehaviour behaviour;
    }

    public bool randomizeEntry;

    public BehaviourEntry[] interactionEntries;

    public DefaultBehaviourEntry[] defaultBehaviours;

    private Nemie nemie;

    private void Start()
    {
        // The Nemie is taken from the parent transform, so this component must sit on a child of
        // the Nemie object.
        nemie = transform.parent.GetComponent<Nemie>();
        // Only logs warnings about empty or null behaviour lists and changes nothing. Empty
        // entries are also rejected later in IsEntryPossible.
        var array = interactionEntries;
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i].availableBehaviours.Length == 0)
            {
                Debug.LogWarning($"Interaction entry [index:{i}] contains a list of zero available behaviours.", this);
                continue;
            }
            var array2 = array[i].availableBehaviours;
            for (int l = 0; l < array2.Length; l++)
            {
                if (array2[l] == null)
                {
                    Debug.LogWarning($"Interaction entry [index:{i}] contains a null behaviour [index:{l}].", this);
                }
            }
        }
    }

    /// <summary>
    /// Returns false when no entry passes and no default behaviours exist.
    /// </summary>
    public bool OnInteraction()
    {
        if (!randomizeEntry)
        {
            var array = interactionEntries;
            foreach (BehaviourEntry behaviourEntry in array)
            {
                if (TryEntry(behaviourEntry))
                {
                    return true;
                }
            }
            return TriggerDefault();
        }
        // These two lists run in parallel: list2[i] holds the Nemies gathered for list[i], which
        // TriggerRandom needs to pair them up.
        var list = new List<BehaviourEntry>();
        var list2 = new List<Nemie[]>();
        for (int j = 0; j < interactionEntries.Length; j++)
        {
            var nemies = Nemie.GetNemies(interactionEntries[j].nemieInteractionLetters, false, false, nemie);
            if (IsEntryPossible(interactionEntries[j], nemies))
            {
                list.Add(interactionEntries[j]);
                list2.Add(nemies);
            }
        }
        if (list.Count > 0)
        {
            TriggerRandom(list, list2);
            return true;
        }
        return TriggerDefault();
    }

    private bool TryEntry(BehaviourEntry entry)
    {
        var nemies = Nemie.GetNemies(entry.nemieInteractionLetters, false, false, nemie);
        if (IsEntryPossible(entry, nemies))
        {
            InteractWithNemies(nemies, entry.availableBehaviours);
            return true;
        }
        return false;
    }

    private bool IsEntryPossible(BehaviourEntry entry, Nemie[] nemies)
    {
        if (entry.availableBehaviours.Length == 0)
        {
            return false;
        }
        // An entry passes only when it has partners or canDoAlone is set, the owner has every
        // required define and none of the excluded ones, and, if requireAllLetters is set, the
        // partners cover its letters.
        if ((nemies.Length > 0 || entry.canDoAlone) && HasAllDefines(entry.onlyWithDefines) && HasNoneOfDefines(entry.onlyWithoutDefines) && (!entry.requireAllLetters || HasAllLetters(nemies, entry.nemieInteractionLetters)))
        {
            return true;
        }
        return false;
    }

    private bool TriggerDefault()
    {
        if (defaultBehaviours != null && defaultBehaviours.Length > 0)
        {
            var array = new NemieBehaviour[defaultBehaviours.Length];
            var array2 = new float[defaultBehaviours.Length];
            for (int i = 0; i < defaultBehaviours.Length; i++)
            {
                array[i] = defaultBehaviours[i].behaviour;
                array2[i] = defaultBehaviours[i].chance;
            }
            TriggerRandom(array, array2, null);
            return true;
        }
        return false;
    }

    private void TriggerRandom(List<BehaviourEntry> entries, List<Nemie[]> nemies)
    {
        if (entries.Count <= 0 || entries.Count != nemies.Count)
        {
            return;
        }
        var array = new NemieBehaviour[entries.Count];
        var array2 = new float[entries.Count];
        for (int i = 0; i < entries.Count; i++)
        {
            // One behaviour per entry is chosen before the draw, so the draw weighs entries by
            // their chance, not by how many behaviours they have.
            array[i] = Utility.Random(entries[i].availableBehaviours);
            array2[i] = entries[i].chance;
        }
        TriggerRandom(array, array2, nemies);
    }

    /// <summary>
    /// A null nemies list means the behaviour starts without partners, as in the default path.
    /// </summary>
    private void TriggerRandom(NemieBehaviour[] behaviours, float[] chances, List<Nemie[]> nemies)
    {
        if (behaviours.Length <= 0 || behaviours.Length != chances.Length)
        {
            return;
        }
        // Chances are divided by their total so the weights sum to 1. Example: chances 1 and 3
        // become 0.25 and 0.75, with running sums 0.25 and 1.0, so a random value of 0.6 picks the
        // second.
        var array = new float[chances.Length];
        float num = 0f;
        for (int i = 0; i < chances.Length; i++)
        {
            array[i] = chances[i];
            num += chances[i];
        }
        for (int j = 0; j < array.Length; j++)
        {
            array[j] /= num;
        }
        float value = Random.value;
        float num2 = 0f;
        bool flag = false;
        for (int k = 0; k < array.Length; k++)
        {
            num2 += array[k];
            if (!(value <= num2))
            {
                continue;
            }
            behaviours[k].Initialize(nemie, nemies != null ? nemies[k] : null);
            flag = true;
            break;
        }
        // If rounding leaves the running sum just below the random value, the last behaviour is
        // used so that one is always started.
        if (!flag)
        {
            int num3 = behaviours.Length - 1;
            behaviours[num3].Initialize(nemie, nemies != null ? nemies[num3] : null);
        }
    }

    private bool HasAllDefines(string[] defines)
    {
        if (defines == null || defines.Length == 0)
        {
            return true;
        }
        for (int i = 0; i < defines.Length; i++)
        {
            if (!nemie.HasDefine(defines[i]))
            {
                return false;
            }
        }
        return true;
    }

    private bool HasNoneOfDefines(string[] defines)
    {
        if (defines == null || defines.Length == 0)
        {
            return true;
        }
        for (int i = 0; i < defines.Length; i++)
        {
            if (nemie.HasDefine(defines[i]))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Each partner can match at most one letter, because a match removes that letter. Example:
    /// filter "AAB" with partners A and B leaves "A", so the check fails.
    /// </summary>
    private static bool HasAllLetters(Nemie[] nemies, string filter)
    {
        if (filter == null || filter.Length == 0)
        {
            return true;
        }
        for (int i = 0; i < nemies.Length && filter.Length > 0; i++)
        {
            // Only the first character of each partner's nemieCharacter is compared.
            var num = filter.IndexOf(nemies[i].nemieCharacter[0]);
            if (num != -1)
            {
                filter = filter.Remove(num, 1);
            }
        }
        return filter.Length == 0;
    }

    private void InteractWithNemies(Nemie[] nemies, NemieBehaviour[] availableBehaviours)
    {
        if (availableBehaviours.Length <= 0)
        {
            return;
        }
        var nemieBehaviour = Utility.Random<NemieBehaviour>(availableBehaviours);
        if (nemieBehaviour != null)
        {
            nemieBehaviour.Initialize(nemie, nemies);
        }
    }
}
