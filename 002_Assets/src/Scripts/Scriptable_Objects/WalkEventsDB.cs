using UnityEngine;

/// <summary>
/// Database of <see cref="UnitWalkEvents.WalkEvents"/>.
/// </summary>
public class WalkEventsDB : ScriptableObject
{
    
    [SerializeField]
    private UnitWalkEvents.WalkEvents[] walkEvents;
    
    /// <summary>
    /// Finds walk event group from given ground type. Null if not found.
    /// </summary>
    public UnitWalkEvents.WalkEvents GetWalkEvents(GroundTypes groundType)
    {
        // Linear search. If several entries share a ground type the first one wins, and null is
        // returned when none matches.
        for (int i = 0; i < walkEvents.Length; ++i)
        {
            if (walkEvents[i].groundType == groundType)
            {
                return walkEvents[i];
            }
        }
        return null;
    }

}
