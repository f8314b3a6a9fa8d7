using UnityEngine;

public class LookAtPointStoryAction : StoryAction
{
	public bool lookAtPlayer;
	public Transform lookAtPoint;
	public bool ignoreY;
	public bool rotatePlayer;
	public GameObject storyAgent;

	public bool timeControlled = true;
	public float activeTime = 3f;
	public float rotationSpeed = 50f;

	public bool deltaAngleControlled;
	public float minDelta = 15f;
	public bool dotProductControlled;
	public float dotProductTreshold = 0.1f;

	private float activeTimer = 0f;
	private bool doneRotating = false;
	
	/// <summary>
	/// Virtual function to invoke explicit zero (or more)
	/// times, all actable components on the instances
	/// and their respective descendants (rather than just one).
	/// Typical imaginable use cases include initializing actions
	/// multiple times based on some certain conditions and so on.
	/// 
	/// NOTE: Currently, don't know which parameters to apply for
	/// virtual interface.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		// The player targets are resolved again on each initialize, so they follow the character
		// active at that moment.
		if (lookAtPlayer) {
			PlayerManager.SpawnedCharacterInfo current;

			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			lookAtPoint = current != null ? current.characterObject.transform : null;
		}
		if (rotatePlayer) {
			PlayerManager.SpawnedCharacterInfo current;
			
			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			storyAgent = current != null ? current.characterObject : null;
		}
		// This falls back to this object's own transform, so there is always a point to look at.
		if (lookAtPoint == null) {
			lookAtPoint = this.transform;
		}

		if (storyAgent == null) {
			Debug.LogWarning("LookAtPointStoryAction doesn't have a agent to rotate.", this);
		}
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and the
	/// respective descendants (rather than just one, for each
	/// instance), in order to reset their action status to the
	/// standby state.
	/// </summary>
	/// <param name="reset">If set to <c>true</c> reset.</param>
	public override void DeinitializeAction(bool reset = false)
	{
		activeTimer = 0f;
		doneRotating = false;

		base.DeinitializeAction(reset);
	}

	void Update()
	{
		// Turning happens only between execute and completion. ExecuteAction itself only resets
		// the state.
		if (ActionActive && ActionWasExecuted && !doneRotating) {
			Vector3 delta;
			delta = lookAtPoint.position - storyAgent.transform.position;
			if (ignoreY) {
				// Flattening the delta turns the agent only around the vertical axis, keeping it
				// upright.
				delta.y = 0;
			}
			
			bool finished = false;
			bool deltaStop = false;
			bool dotStop = false;
			// A zero delta gives no direction to look along, so turning is skipped. Only the timer
			// can then finish the action.
			if (delta.magnitude > 0f) {
				Quaternion target = Quaternion.LookRotation(delta.normalized);
				// RotateTowards caps the turn per frame. At 50 degrees per second and 60 fps, that
				// is about 0.83 degrees per frame.
				storyAgent.transform.rotation = Quaternion.RotateTowards(storyAgent.transform.rotation, target, rotationSpeed * Time.deltaTime);
				
				if (deltaAngleControlled) {
					float d = Quaternion.Angle(storyAgent.transform.rotation, target);
					if (d < minDelta) {
						deltaStop = true;
					}
				}
				if (dotProductControlled) {
					float d = Quaternion.Dot(storyAgent.transform.rotation, target);
					// A quaternion and its negation are the same rotation, hence Abs. A threshold
					// of 0.1 stops once the absolute dot exceeds 0.9.
					if (1f - Mathf.Abs(d) < dotProductTreshold) {
						dotStop = true;
					}
				}
			}
			
			if (timeControlled) {
				activeTimer += Time.deltaTime;
				if (activeTimer >= activeTime) {
					finished = true;
				}
			}
			
			// Every enabled criterion must be met and disabled ones are ignored. If none are
			// enabled, the action is done on the first update.
			bool notYetTime = !(finished) && timeControlled;
			bool notYetDeltas = !(deltaStop) && deltaAngleControlled;
			bool notYetDot = !(dotStop) && dotProductControlled;
			doneRotating = !(notYetTime || notYetDeltas || notYetDot);
		}
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		activeTimer = 0f;
		doneRotating = false;
	}
	/// <summary>
	/// Determines whether this <see cref="T:LookAtPointStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		return doneRotating;
	}

	private void OnDrawGizmosSelected()
	{
		if (lookAtPoint != null) {
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(lookAtPoint.position, 0.1f);
		}
	}
}
