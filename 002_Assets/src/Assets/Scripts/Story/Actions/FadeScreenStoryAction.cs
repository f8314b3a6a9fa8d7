using UnityEngine;

/// <summary>
/// Instruction to fade the screen to black. Can repeat the action as well.
/// </summary>
public class FadeScreenStoryAction : SimpleStoryAction
{
	/// <summary>
	/// FadeOutAndIn fades to black, holds for fadedTime, then fades back in.
	/// </summary>
	public enum FadeTypes
	{
		FadeOutAndIn,
		FadeOut,
		FadeIn
	}

	/// <summary>
	/// The fade type.
	/// </summary>
	public FadeTypes fadeType;
	/// <summary>
	/// Time that does the fading action.
	/// </summary>
	public float fadeOutTime = 1.0f;
	/// <summary>
	/// Time the screen stays faded.
	/// </summary>
	public float fadedTime = 0.30f;
	/// <summary>
	/// Time that does the fading in action.
	/// </summary>
	public float fadeInTime = 1.0f;
	/// <summary>
	/// Whether to wait for the fade to finish.
	/// </summary>
	public bool waitForFade = true;
	/// <summary>
	/// The fading done flag.
	/// </summary>
	private bool fadingDone;
	/// <summary>
	/// The fade timer.
	/// </summary>
	private float fadeTimer;
	/// <summary>
	/// The fading step.
	/// </summary>
	private int fadingStep;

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
		base.InitializeAction(repeated);
		fadingDone = false;
		fadeTimer = 0f;
		fadingStep = 0;
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// </summary>
	public override void ExecuteAction()
	{
		base.ExecuteAction();
		fadingDone = false;
		fadeTimer = 0f;
		fadingStep = 0;

		// Without waiting, the fade is started once here and the action counts as done at once.
		// Update then does nothing because fadingDone is already true.
		if (!waitForFade) {
			// Since we don't wait for the fading, we're done.
			fadingDone = true;
			switch (fadeType) {
			case FadeTypes.FadeIn:
				ScreenFade.FadeIn(fadeInTime);
				break;
			case FadeTypes.FadeOut:
				ScreenFade.FadeOut(fadeOutTime);
				break;
			case FadeTypes.FadeOutAndIn:
				ScreenFade.Fade(fadeInTime, fadedTime, fadeOutTime);
				break;
			}
		}
	}

	protected void Update()
	{
		// When waiting, Update drives the fade. Each ScreenFade call is retried until it returns
		// true, then the fade duration is waited out here.
		if (ActionActive && waitForFade && !fadingDone) {
			if (fadeType == FadeTypes.FadeOutAndIn) {
				if (fadingStep == 0) {
					// The step advances only on the frame FadeOut accepts the request.
					if (ScreenFade.FadeOut(fadeOutTime)) {
						++fadingStep;
						fadeTimer = 0;
					}
				} else if (fadingStep == 1) {
					fadeTimer += Time.deltaTime;
					// This waits for the fade out plus the hold. With the defaults that is 1.0 +
					// 0.30 = 1.3 seconds after the fade out was accepted.
					if (fadeTimer >= fadeOutTime + fadedTime) {
						fadeTimer = 0;
						++fadingStep;
					}
				} else if (fadingStep == 2) {
					if (ScreenFade.FadeIn(fadeInTime)) {
						++fadingStep;
						fadeTimer = 0;
					}
				} else if (fadingStep == 3) {
					// This waits out the fade in, 1.0 second by default. Step 4 then marks the
					// action done on the following frame.
					fadeTimer += Time.deltaTime;
					if (fadeTimer >= fadeInTime) {
						fadeTimer = 0;
						++fadingStep;
					}
				} else {
					fadingDone = true;
				}
			} else if (fadeType == FadeTypes.FadeOut) {
				if (fadingStep == 0) {
					if (ScreenFade.FadeOut(fadeOutTime)) {
						++fadingStep;
						fadeTimer = 0;
					}
				} else {
					fadeTimer += Time.deltaTime;
					if (fadeTimer >= fadeOutTime) {
						fadingDone = true;
					}
				}
			} else if (fadeType == FadeTypes.FadeIn) {
				if (fadingStep == 0) {
					if (ScreenFade.FadeIn(fadeInTime)) {
						++fadingStep;
						fadeTimer = 0;
					}
				} else {
					fadeTimer += Time.deltaTime;
					if (fadeTimer >= fadeInTime) {
						fadingDone = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Determines whether this <see cref="T:FadeScreenStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		// When waiting, the action is done only after the whole sequence has finished.
		return base.IsActionDone() && (!waitForFade || fadingDone);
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
		// Clearing the step makes the next run start again from step 0.
		fadingDone = false;
		fadeTimer = 0f;
		fadingStep = 0;
		base.DeinitializeAction(reset);
	}
}
