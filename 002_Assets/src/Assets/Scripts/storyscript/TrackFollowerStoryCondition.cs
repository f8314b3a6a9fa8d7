/*
 * Met while a TrackFollower's SValue lies within lowerS to upperS inclusive. If no follower is
 * assigned, initialization resolves one. With actorIsPlayer it comes from the current active
 * player character, and the component is added if missing. Otherwise it is searched for among
 * trackFollowerObj's children, including inactive ones. The resolved reference is kept for later
 * initializations.
 */
using UnityEngine;

public class TrackFollowerStoryCondition : StoryCondition
{
	public bool actorIsPlayer = false;
	public TrackFollower trackFollower = null;
	public GameObject trackFollowerObj = null;
	public float lowerS = 0.0f;
	public float upperS = 1.0f;

	public override void InitializeCondition()
	{
		if (this.trackFollower == null)
		{
			if (actorIsPlayer)
			{
				PlayerManager.SpawnedCharacterInfo spawnInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
				this.trackFollower = spawnInfo != null ? spawnInfo.characterObject.GetOrAddComponent<TrackFollower>() : null;
				Debug.LogWarning("Trackfollowerstorycondition is using player");
			}
			else if (this.trackFollowerObj != null)
			{
				this.trackFollower = this.trackFollowerObj.GetComponentInChildren<TrackFollower>(true);
				if (this.trackFollower == null)
				{
					Debug.LogWarning("Unable to find track follower component on object.", this);
				}
			}
			else
			{
				Debug.LogWarning("TrackFollowerStoryCondition doesn't have a track follower set.", this);
			}
		}

		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		if (this.trackFollower != null)
		{
			float s = this.trackFollower.SValue;
			return s >= this.lowerS && s <= this.upperS;
		}

		// With no follower resolved, the condition counts as met rather than holding anything
		// back.
		return true;
	}

	public override void DeinitializeCondition()
	{
		base.DeinitializeCondition();
	}

	/// <summary>
	/// actorIsPlayer alone still counts as an error until a follower has been resolved, because
	/// only the two fields are checked.
	/// </summary>
	public override bool EvaluateErrors()
	{
		if (base.EvaluateErrors())
		{
			return true;
		}

		// Check if we don't have any track followers.
		return this.trackFollowerObj == null && this.trackFollower == null;
	}
}
