/*
 * Each frame scales the starting x position by the camera's width-to-height ratio divided by
 * DEFAULT, clamped to 0.6–1.0.
 */
using UnityEngine;

public class RatioIndependent : MonoBehaviour {

	[SerializeField]
	private Camera camera;

	private const float DEFAULT = 1.7777778f;

	private Vector3 startPosition;

	private float minRatio = 0.6f;
	private float maxRatio = 1.0f;

	void Start ()
	{
		startPosition = transform.position;
	}

	void Update ()
	{
		float currentRatio = (float)camera.pixelWidth / camera.pixelHeight;

		// For example, a 1000x1000 view gives 1.0 / 1.7777778 = 0.5625, which is clamped up to
		// 0.6.
		float relativePart = currentRatio / DEFAULT;

		relativePart = Mathf.Clamp(relativePart, minRatio, maxRatio);

		Vector3 moveTarget = startPosition;

		moveTarget.x = moveTarget.x * relativePart;

		transform.position = moveTarget;
	}
}
