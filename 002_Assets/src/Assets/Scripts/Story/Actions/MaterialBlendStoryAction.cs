/*
 * Blends one material slot of a renderer between startMaterial and targetMaterial, frame by frame
 * in Update. ExecuteAction finds the renderer, checks the inputs and snapshots the slot's current
 * material. Update then runs an optional fade-in from that snapshot to startMaterial, then the
 * main blend: once over blendTime, or ping-pong while continueWhileCondition holds. An optional
 * fade-out back to the snapshot follows. ResetBackToInitial writes the snapshot back into the
 * slot, and IsActionDone waits for the fade-out to end.
 */
using UnityEngine;

/// <summary>
/// Action for blending between two materials on the renderer (only works with materials without instancing).
/// </summary>
public class MaterialBlendStoryAction : StoryAction
{
	public enum BlendType
	{
		BlendOverTime,
		BlendPingPong
	}

	[Tooltip("The actor to grab the renderer from at runtime.")]public GameObject actor;
	[Tooltip("If the actor is the current player.")]public bool actorIsPlayer;
	[Tooltip("The renderer to modify the material of.")]public Renderer renderer;
	[Tooltip("The material index to blend.")]public int materialIndex;
	[Tooltip("The material to blend from.")]public Material startMaterial;
	[Tooltip("The material to blend to.")]public Material targetMaterial;
	[Tooltip("The time it takes to blend from start to target. Or the time period for the ping pong.")]public float blendTime = 1.0f;
	[Tooltip("The type of blending.")]public BlendType blendType;
	[Tooltip("If blendType is set to BlendPingPong this condition must be false for this action to finish executing.")]public VariableStoryCondition continueWhileCondition;
	[Tooltip("The curve used for blending.")]public AnimationCurve blendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	[Tooltip("If we are to fade from our current material to the start material first.")]public bool fadeInAtStart = true;
	[Tooltip("If we are to fade back to the material we had when starting the blending when finished.")]public bool fadeBackWhenFinished;
	[Tooltip("The time it takes to fade in and out.")]public float fadeTime = 1f;

	/// <summary>
	/// hasStarted gates Update. hasFinished marks the end of the main blend, and isFadingOut keeps
	/// Update running past it until the fade back completes.
	/// </summary>
	private bool hasStarted;
	private float timer;
	private bool hasFinished;
	private bool isFadingIn;
	private bool isFadingOut;
	/// <summary>
	/// initialMaterial is the slot snapshot taken in ExecuteAction. fadeOutStartMaterial is a
	/// snapshot of the blended state, taken on the first fade-out frame.
	/// </summary>
	private Material initialMaterial;
	private Material fadeOutStartMaterial;
	private Material[] rendererMaterials;
	private Material modifyMaterial;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Awake only logs setup problems. ExecuteAction repeats the checks and ends the action at
		// once when something is missing.
		if (actor == null && renderer == null && !actorIsPlayer) {
			Debug.LogError("Neither of actor and renderer has not been set on the MaterialBlendStoryAction!", this);
		}
		
		if (startMaterial == null) {
			Debug.LogError("The start material has not been set on the MaterialBlendStoryAction!", this);
		}
		
		if (targetMaterial == null) {
			Debug.LogError("The target material has not been set on the MaterialBlendStoryAction!", this);
		}
		
		if (blendType == BlendType.BlendPingPong && continueWhileCondition == null) {
			Debug.LogError("The blend type is set to ping pong, but is missing a continueWhileCondition on the MaterialBlendStoryAction!", this);
		}
	}

	/// <summary>
	/// Virtual function to invoke explicitly one (or more)
	/// times all actable components on the instances and their
	/// respective descendants (rather than just one), in order
	/// to execute their own action routines.
	/// 
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		hasStarted = false;
		hasFinished = false;
		timer = 0;

		modifyMaterial = null;
		initialMaterial = null;
		isFadingIn = false;
		isFadingOut = false;

		if (actorIsPlayer) {
			PlayerManager.SpawnedCharacterInfo current;
			
			current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			actor = current != null ? current.characterObject : null;
			// The renderer is cleared so that ExecuteAction looks it up again under the current
			// player's object.
			renderer = null;
		}
	}
	public override void ExecuteAction()
	{
		hasStarted = true;
		hasFinished = false;
		timer = 0;

		modifyMaterial = null;
		initialMaterial = null;
		isFadingIn = fadeInAtStart;
		isFadingOut = false;

		// Each early return sets hasFinished while isFadingOut stays false, so IsActionDone
		// reports done and Update does nothing.
		if (renderer == null) {
			if (actor != null) {
				renderer = actor.GetComponentInChildren<Renderer>();
				if (renderer == null) {
					hasFinished = true;
					Debug.LogWarning("Unable to find renderer on actor in MaterialBlendStoryAction!", this);
					return;
				}
			} else {
				hasFinished = true;
				return;
			}
		}

		if (startMaterial == null || targetMaterial == null) {
			hasFinished = true;
			return;
		}

		if (materialIndex < 0 || materialIndex >= renderer.sharedMaterials.Length) {
			hasFinished = true;
			Debug.LogError("Invalid material index set on MaterialBlendStoryAction!", this);
			return;
		}

		// Renderer.materials returns per-renderer material instances, so the Lerp calls change
		// only this renderer. initialMaterial keeps the slot's look from before the blend.
		rendererMaterials = renderer.materials;
		modifyMaterial = rendererMaterials[materialIndex];
		initialMaterial = new Material(modifyMaterial);
		initialMaterial.CopyPropertiesFromMaterial(modifyMaterial);
	}
	private void Update()
	{
		if (hasStarted) {
			if (!hasFinished || isFadingOut) {
				// One timer serves every phase and is reset to 0 at each phase change, so any
				// overshoot on the last frame is dropped.
				timer += Time.deltaTime;
				
				if (isFadingIn) {
					if (timer < fadeTime) {
						// Example: with fadeTime 1 and timer 0.25, blendT is 0.25, and the default
						// ease-in-out curve turns that into a weight of about 0.16 toward
						// startMaterial.
						float blendT = timer / fadeTime;
						UpdateFadeInMaterial(blendT);
					}
					else {
						UpdateFadeInMaterial(1f);
						isFadingIn = false;
						timer = 0;
					}
				}
				else if (isFadingOut) {
					if (timer < fadeTime) {
						float blendT = timer/fadeTime;
						UpdateFadeOutMaterial(blendT);
					}
					else {
						ResetBackToInitial();

						isFadingOut = false;
						timer = 0;
					}
				}
				else
				if (blendType == BlendType.BlendOverTime) {
					if (timer < blendTime) {
						float blendT = (timer) / blendTime;
						UpdateMaterial(blendT);
					}
					else {
						UpdateMaterial(1f);
						hasFinished = true;
						isFadingOut = fadeBackWhenFinished;
						timer = 0;
					}
				}
				else if (blendType == BlendType.BlendPingPong) {
					// Example: with blendTime 1 and timer 1.5, PingPong gives 0.5, so blendT is
					// 0.5 on the way back from targetMaterial toward startMaterial.
					float blendT = Mathf.PingPong(timer, blendTime) / blendTime;
					UpdateMaterial(blendT);

					// The condition is checked every frame, so the ping-pong can stop mid-cycle at
					// any blendT. A null condition ends the blend after its first frame.
					if (continueWhileCondition == null || !continueWhileCondition.IsConditionMet()) {
						hasFinished = true;
						isFadingOut = fadeBackWhenFinished;
						timer = 0;
					}
				}
			}
		}
	}
	/// <summary>
	/// Clamping keeps the weight within 0..1 even for curves that overshoot.
	/// </summary>
	private void UpdateMaterial(float blendT)
	{
		blendT = Mathf.Clamp01(blendCurve.Evaluate(blendT));
		modifyMaterial.Lerp(startMaterial, targetMaterial, blendT);
	}
	private void UpdateFadeInMaterial(float blendT)
	{
		blendT = Mathf.Clamp01(blendCurve.Evaluate(blendT));
		modifyMaterial.Lerp(initialMaterial, startMaterial, blendT);
	}
	private void UpdateFadeOutMaterial(float blendT)
	{
		if (fadeOutStartMaterial == null) {
			fadeOutStartMaterial = new Material(modifyMaterial);
			fadeOutStartMaterial.CopyPropertiesFromMaterial(modifyMaterial);
		}

		blendT = Mathf.Clamp01(blendCurve.Evaluate(blendT));
		modifyMaterial.Lerp(fadeOutStartMaterial, initialMaterial, blendT);
	}
	/// <summary>
	/// Puts the snapshot into the renderer's shared slot and then clears it, so a later call, such
	/// as the one in DeinitializeAction after a fade-out, leaves the renderer alone. The fade-out
	/// snapshot is destroyed here.
	/// </summary>
	private void ResetBackToInitial()
	{
		if (initialMaterial != null) {
			if (renderer != null) {
				Material[] mats = renderer.sharedMaterials;
				mats[materialIndex] = initialMaterial;
				renderer.sharedMaterials = mats;
			}
			initialMaterial = null;
		}

		if (fadeOutStartMaterial != null) {
			Destroy(fadeOutStartMaterial);
			fadeOutStartMaterial = null;
		}
	}
	/// <summary>
	/// Determines whether this <see cref="T:MaterialBlendStoryAction"/> is
	/// action done.
	/// </summary>
	/// <returns><c>true</c> if this instance is action done; otherwise,
	/// <c>false</c>.</returns>
	public override bool IsActionDone()
	{
		// True only once the main blend has ended and any fade back has finished.
		return hasStarted && hasFinished && !isFadingOut;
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
		// Clearing the flags stops Update, and ResetBackToInitial restores the slot even when a
		// fade was cut short.
		hasStarted = false;
		hasFinished = false;
		isFadingIn = false;
		isFadingOut = false;
		ResetBackToInitial();

		base.DeinitializeAction(reset);
	}
}
