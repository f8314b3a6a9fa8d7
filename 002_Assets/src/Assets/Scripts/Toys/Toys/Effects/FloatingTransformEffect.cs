/*
 * Bobs the object up and down around a stored local position, following a sine wave.
 */
using UnityEngine;

public class FloatingTransformEffect : MonoBehaviour {

	public float size = 0.5f;
	public float speed = 0.3f;
	
	Vector3 basePosition = Vector3.zero;
	
	void Start () {
		UpdateBasePosition();
	}
	
	public void UpdateBasePosition () {
		basePosition = transform.localPosition;
	}
	
	void Update () {
		
		Vector3 position = basePosition;
		// h swings between -size and +size, and one full cycle takes 2π/speed seconds.
		float h = Mathf.Sin(Time.time * speed) * size;
		transform.localPosition = new Vector3(position.x, position.y + h, position.z);
	}
}
