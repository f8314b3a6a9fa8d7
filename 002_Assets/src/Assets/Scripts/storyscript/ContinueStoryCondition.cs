/*
 * A condition that becomes met only when SetAsDone is called from outside, while keeping a shared
 * continue counter on AreaControlsGUIController in step with whether any waiting action is ready.
 * While active and not done, Update polls every 0.25 seconds. It adds one to extraContinueCount
 * when a waiting action becomes ready and takes it back when none is. hasInitialized records
 * whether this instance currently holds one unit of that count, so SetAsDone, reset,
 * deinitialization and the poll each return it at most once.
 */
using UnityEngine;

public class ContinueStoryCondition : StoryCondition
{
	public bool skipQueuing = false;

	private bool isDone = false;
	private bool hasInitialized = false;

	private const float CheckReadyTimer = 0.25f;

	private float checkTimer = 0.0f;

	public override void InitializeCondition()
	{
		base.InitializeCondition();

		this.isDone = false;
		this.hasInitialized = false;
	}

	public override bool IsConditionMet()
	{
		return isDone;
	}

	public override void DeinitializeCondition()
	{
		this.isDone = false;

		// Make sure to decrease our count
		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount--;
		}

		base.DeinitializeCondition();
	}
	public override void ResetCondition()
	{
		this.isDone = false;

		// Make sure to decrease our count
		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount--;
		}

		base.ResetCondition();
	}

	void Update()
	{
		if (IsActive && !isDone)
		{
			this.checkTimer -= Time.deltaTime;
			if (this.checkTimer <= 0.0f)
			{
				this.checkTimer = CheckReadyTimer;
				if (!this.hasInitialized && this.WaitingForCount > 0)
				{
					if (StoryCondition.IsAnyActionReady(this))
					{
						this.hasInitialized = true;
						AreaControlsGUIController.instance.extraContinueCount++;
					}
				}
				else if (this.hasInitialized && !StoryCondition.IsAnyActionReady(this))
				{
					this.hasInitialized = false;
					AreaControlsGUIController.instance.extraContinueCount--;
				}
			}
		}
	}

	public void SetAsDone()
	{
		this.isDone = true;

		// Make sure to decrease our count
		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount--;
		}
	}
}
