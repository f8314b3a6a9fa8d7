using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lets the player pick a wig from the choices HUD, then flies the chosen wig along a curve onto a
/// bone of the actor. The action is done only once a choice is made and the flight has finished.
/// </summary>
public class ChooseWigStoryAction : StoryAction
{
	[System.Serializable]
	public class Choice
	{
		public Transform transform;
		public Sprite icon;
		public bool useCustomTransform;
		public Vector3 customPosition;
		public Vector3 customRotation;
		public Vector3 customScale;
		public string analyticEventName;
	}

	public bool actorIsPlayer;

	//Actor that will wear the chosen wig.
	public Transform actor;

	//Name of bone attached to where the wig should be positioned.
	public string attachBoneName = string.Empty;

	//How long it will take for the wig to reach its position.
	public float attachTime = 1f;

	//Height of curve the wig will travel to its target position.
	public float interpolationHeight = 1f;

	//Audio played when a choice is selected.
	public AudioClip choiceSound;

	//Each choice available to the player.
	public Choice[] choices;

	//Offset to display the choice icon.
	public Vector2 promptScreenSpaceOffset = Vector2.zero;

	//Offset in viewport space to display the choice icon.
	public Vector2 promptViewportOffset = Vector2.zero;

	//Returns which icon the player choosed.
	public IntStoryVariable returnVariable;

	//Bit mask of which choices are available to the player.
	public IntStoryVariable maskVariable;

	//If the player has selected a choice.
	private bool hasChosen = false;

	//Indexes into choices that can be selected.
	private int[] usedChoices;

	//Bone that the wig will be attached to.
	private Transform attachTo;

	//Choice the player selected.
	private Choice chosen = null;

	//Wig that the player selected.
	private Transform chosenItem = null;

	//Starting rotation of the wig.
	private Quaternion startRotation = Quaternion.identity;

	//Starting scale of the wig.
	private Vector3 startScale = Vector3.zero;

	//How long the wig has traveled to its target position.
	private float timer = 0f;

	//Target scale of the wig when attached.
	private Vector3 targetScale = Vector3.zero;

	//If the wig has been attached.
	private bool isDone = false;

	//Interpolation curve for the wig to travel to the player.
	private Spline spline = null;

	//List of points for the interpolation curve.
	private Vector3[] splinePoints = null;

	public override void InitializeAction(bool repeated)
	{
		hasChosen = false;
		isDone = false;

		if (actorIsPlayer) {
			var currentPlayer = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter ();
			actor = currentPlayer.characterObject.transform;
		}

		if (actor != null) {
			// If the bone is not found, the actor root is used, so the wig always has a parent to
			// attach to.
			attachTo = actor.Search(attachBoneName);
			if (attachTo == null) {
				attachTo = actor;
				Debug.LogWarning("ChooseWigStoryAction could not found bone: " + attachBoneName, this);
			}
			// hide existing wig
			var equipment = actor.GetComponentInChildren<CharacterEquip> ();
			if (equipment != null && equipment.ToyCustomize != null) {
				// The current hat is unequipped before the choices are shown, so the new wig does
				// not sit on top of it.
				equipment.ToyCustomize.UnequipItemsWithType ("hat", 1);
				equipment.Reload ();
			}
		} else {
			Debug.LogError("ChooseWigStoryAction doesn't have an actor set.", this);
		}

		for (int i = 0; i < choices.Length; i++) {
			if (choices[i].transform == null) {
				Debug.LogError("ChooseWigStoryAction missing choice transform at index " + i, this);
			}
			if (choices[i].icon == null) {
				Debug.LogError("ChooseWigStoryAction missing choice icon at index " + i, this);
			}
		}
	}

	public override void ExecuteAction()
	{
		hasChosen = false;
		isDone = false;
		timer = 0f;

		var hud = StorytimeGUIController.instance.ChoicesHud;

		if (maskVariable != null) {
			int mask = maskVariable.value;
			int count = 0;
			for (int i = 0; i < choices.Length; i++) {
				// Bit i of the mask enables choice i. For example, mask 5 (binary 101) with three
				// choices gives usedChoices {0, 2}. Bits at or above choices.Length are ignored.
				// The first pass only counts, so the array can be sized exactly.
				if ((mask & (1 << i)) != 0) {
					count++;
				}
			}
			usedChoices = new int[count];
			int index = 0;
			for (int i = 0; i < choices.Length; i++) {
				if ((mask & (1 << i)) != 0) {
					usedChoices[index++] = i;
				}
			}
		} else {
			usedChoices = new int[choices.Length];
			for (int i = 0; i < choices.Length; i++) {
				usedChoices[i] = i;
			}
		}

		Sprite[] icons = new Sprite[usedChoices.Length];
		string[] analyticNames = new string[usedChoices.Length];
		for (int i = 0; i < usedChoices.Length; i++) {
			int index = usedChoices[i];
			icons[i] = choices[index].icon;
			analyticNames[i] = choices[index].analyticEventName;
		}

		hud.SetIcons (icons, null, analyticNames, false);
		// This relies on InitializeAction having found attachTo from an actor.
		hud.SetPosition (attachTo.position, promptScreenSpaceOffset, promptViewportOffset);
		hud.DisplayChoices (WigChoosen);
	}

	//Callback from the HUD.
	private void WigChoosen(int index)
	{
		hasChosen = true;
		isDone = false;

		// The HUD reports a position among the shown icons, which usedChoices maps back to the
		// real choice index.
		if (index >= 0 && index < usedChoices.Length) {
			int realIndex = usedChoices[index];
			if (returnVariable != null) {
				returnVariable.value = realIndex;
			}
			if (maskVariable != null) {
				// The picked bit is cleared so the same wig is not offered again. For example,
				// mask 5 with choice 2 picked becomes 1.
				maskVariable.value &= ~(1 << realIndex);
			}

			// chosen must be set before AttachWig, which reads its useCustomTransform.
			chosen = choices[realIndex];

			AttachWig (choices [realIndex].transform);

			if (choiceSound != null) {
				GlobalCustomSound.Play2DClip (choiceSound, Vector3.zero);
			}
		} else {
			// On an out-of-range index no wig moves, so isDone is set here to let the action still
			// finish.
			isDone = true;
			Debug.LogError ("A choice outside of the range was choosed: " + index);
		}

		var choicesHud = StorytimeGUIController.instance.ChoicesHud;
		choicesHud.UnregisterActionButtonListeners();
		choicesHud.Hide();
	}

	//Attach the choosen wig to the player.
	private void AttachWig(Transform transform)
	{
		// SetParent keeps the world pose, so the flight starts where the wig was. The start scale
		// is read after reparenting, as a local scale.
		transform.SetParent(attachTo);

		chosenItem = transform;
		startRotation = transform.rotation;
		startScale = transform.localScale;
		if (chosen.useCustomTransform) {
			targetScale = chosen.customScale;
		} else {
			targetScale = Vector3.Scale (startScale, attachTo.localScale);
		}

		TrackFollower tracker = chosenItem.GetComponent<TrackFollower> ();
		if (tracker != null && tracker.enabled) {
			Debug.Log ("Disabled track follower for wig.", this);
			// The track follower is turned off so it does not keep moving the wig during the
			// flight.
			tracker.enabled = false;
		}

		// Create our Spline using our array of positions
		splinePoints = new Vector3[4];
		// Only point 0 is fixed. Points 1 to 3 are filled in each frame before sampling, because
		// the bone can move.
		splinePoints [0] = transform.position;
		spline = new Spline (splinePoints, false);
	}

	/// <summary>
	/// This runs in LateUpdate so the target follows the bone after animation has posed it this
	/// frame.
	/// </summary>
	protected void LateUpdate()
	{
		if (ActionActive && chosenItem != null && !isDone) {

			// Move the wig to the player along a curve.
			timer += Time.deltaTime;
			// On the frame the timer reaches attachTime, the wig snaps to its final local pose
			// instead of sampling the curve.
			isDone = timer >= attachTime;
			if (!isDone) {
				float percent = timer / attachTime;

				Vector3 startPos = splinePoints[0];
				Vector3 targetPos = attachTo.position;
				Quaternion targetRotation = attachTo.rotation;
				if (chosen.useCustomTransform) {
					targetPos = attachTo.TransformPoint (chosen.customPosition);
					targetRotation = attachTo.rotation * Quaternion.Euler(chosen.customRotation);
				}

				// The two control points sit at 40% and 80% of the way across, raised 0.7 times
				// and 1 times interpolationHeight above the mid height. For example, start
				// (0,0,0), target (10,2,0) and height 1 give (4,1.7,0) and (8,2,0).
				splinePoints [1] = new Vector3 (startPos.x * 0.6f + targetPos.x * 0.4f, (startPos.y + targetPos.y) * 0.5f + interpolationHeight * 0.7f, startPos.z * 0.6f + targetPos.z * 0.4f);
				splinePoints [2] = new Vector3 (startPos.x * 0.2f + targetPos.x * 0.8f, (startPos.y + targetPos.y) * 0.5f + interpolationHeight, startPos.z * 0.2f + targetPos.z * 0.8f);
				splinePoints [3] = targetPos;

				// percent is scaled by 3 to span the four points, from 0 to 3.
				chosenItem.position = spline.GetPosition (percent * (splinePoints.Length - 1));
				chosenItem.rotation = Quaternion.Lerp (startRotation, targetRotation, percent);
				chosenItem.localScale = Vector3.Lerp (startScale, targetScale, percent);
			} else {
				// Correct to final transform.
				if (chosen.useCustomTransform) {
					// Local values are used so the wig stays fixed to the bone once parented.
					chosenItem.localPosition = chosen.customPosition;
					chosenItem.localRotation = Quaternion.Euler(chosen.customRotation);
					chosenItem.localScale = targetScale;
				} else {
					chosenItem.localPosition = Vector3.zero;
					chosenItem.localRotation = Quaternion.identity;
					chosenItem.localScale = targetScale;
				}
			}
		}
	}

	public override bool IsActionDone()
	{
		// Both are needed: a choice alone is not enough while the wig is still flying.
		return hasChosen && isDone;
	}

	public override void DeinitializeAction(bool reset)
	{
		var hud = StorytimeGUIController.instance.ChoicesHud;
		hud.Hide();

		timer = 0f;
		hasChosen = false;
		isDone = false;
		chosen = null;
		chosenItem = null;

		base.DeinitializeAction(reset);
	}
}
