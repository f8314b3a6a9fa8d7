/*
 * Enables a TrackFollower and reports not done until the follower's ReachedEnd is true; the
 * follower is not disabled again here. Without an assigned follower, Start warns and takes one
 * from this object or its children.
 */
using UnityEngine;

public class TriggerFollowTrack : BaseTrigger
{
    public TrackFollower trackFollower;

    bool isActive = false;

    void Start()
    {
        if (trackFollower == null)
        {
            Debug.LogWarning("No Track Follower defined for TriggerFollowTrack!");
            trackFollower = GetComponentInChildren<TrackFollower>();
        }
    }

    void Update()
    {
        if (isActive)
        {
            if (trackFollower.ReachedEnd)
            {
                isActive = false;
            }
        }
    }

    protected override void OnTriggered()
    {
        isActive = true;
        trackFollower.enabled = true;
    }

    public override bool IsTriggerDone()
    {
        return !isActive;
    }
}
