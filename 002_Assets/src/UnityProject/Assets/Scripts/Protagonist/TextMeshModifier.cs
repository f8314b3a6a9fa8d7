/*
 * Fades a text mesh's color toward a target or back to its original color. Awake stores the
 * inspector target in colorHolder, and the Highlighted setter swaps targetColor between the
 * highlight color and that stored value. ColorWord and RevertColorWord lerp currentColor over a
 * given time. A tap asks the active text story to repeat its narrator.
 */
using UnityEngine;
using System.Collections;

public class TextMeshModifier : MonoBehaviour {

	public RallanorTextMesh textMesh;

	public BoxCollider hitbox;
	public Color originalColor;
	public Color targetColor;
	public Color highlightColor;
	private Color colorHolder;

	private Color currentColor;
	public ParticleSystem highlightParticles;

	private bool isHighlighted;

	// Use this for initialization
	void Start () {
	
	}
	
	void Awake() {
		currentColor = originalColor;

		// Kept so that setting Highlighted to false restores the inspector target after a
		// highlight has replaced it.
		colorHolder = targetColor;
		textMesh.textColor = originalColor;
	}

	void OnDestroy() {
	}

	public void SetWord(string text){
		textMesh.text = text;
	}

	public bool Highlighted {
		get {
			return isHighlighted;
		}

		set {
			isHighlighted = value;
			if (isHighlighted) {
				targetColor = highlightColor;
			} else {
				targetColor = colorHolder;
			}
		}
	}

	public void TriggerParticle()
	{
		if(highlightParticles!=null)
			highlightParticles.Play();
	}

	void OnTouch(TouchEvent ev)
	{
		if (ev.tap){
			DisplayTextStoryAction activeStory = StoryTextController.instance.GetActiveTextStory();
			if (activeStory != null){
				activeStory.RepeatNarrator(null);
			}
		}
	}

	public IEnumerator ColorWord(float time)
	{
		// Returns at once when the color is already at the target, and stops early if textMesh
		// becomes null. On the last frame t reaches 1 or more, and Color.Lerp clamps it, so the
		// color lands exactly on the target.
		if (currentColor == targetColor) yield break;
		Color startColor = currentColor;

		float startTime = Time.time;
		float elapsedTime = 0f;
		while(elapsedTime<time && textMesh!=null) {
			elapsedTime = (Time.time - startTime);
			float t = elapsedTime/time;
			currentColor = Color.Lerp(startColor, targetColor, t);
			textMesh.textColor = currentColor;
			yield return null;
		}
	}

	public IEnumerator RevertColorWord(float time)
	{
		if (currentColor == originalColor) yield break;
		Color startColor = currentColor;

		float startTime = Time.time;
		float elapsedTime = 0f;
		while(elapsedTime<time && textMesh!=null) {
			elapsedTime = (Time.time - startTime);
			float t = elapsedTime/time;
			currentColor = Color.Lerp(startColor, originalColor, t);
			textMesh.textColor = currentColor;
			yield return null;
		}
	}
}
