using UnityEngine;

/// <summary>
/// Rotates this transform depending on it's forward movement.
/// </summary>
public class TrackWheel : MonoBehaviour 
{
	/// <summary>
	/// The transform of the root vehicle where blue-axis is forward.
	/// </summary>
	[SerializeField]
	[Tooltip("The transform of the root vehicle where blue-axis is forward.")]
	private Transform vehicleTransform;

	/// <summary>
	/// If the wheels are updated automatically.
	/// </summary>
	[Tooltip("If the wheels are updated automatically.")]
	public bool automaticUpdate = true;

	/// <summary>
	/// The radius of the wheel.
	/// </summary>
	[Tooltip("The radius of the wheel.")]
	public float wheelRadius = 1f;
	private float fullRadius = 1f;

	private Vector3 lastPosition = Vector3.zero;

	private void Start()
	{
		if (vehicleTransform == null)
		{
			vehicleTransform = transform.parent;
		}
		float globalScale = transform.lossyScale.x;
		// This is the radius in the wheel's local units, using only the x scale. For example,
		// radius 0.5 at scale 2 gives 0.25.
		fullRadius = wheelRadius / globalScale;
		lastPosition = transform.position;
	}

	private void Update()
	{
		if (automaticUpdate)
		{
			Vector3 diff = this.transform.position - lastPosition;
			lastPosition = this.transform.position;
			// Only motion along the vehicle's forward axis counts, so sliding sideways doesn't
			// spin the wheel and reversing spins it backwards.
			float movedDistance = Vector3.Dot(diff, vehicleTransform.forward);
			UpdateMovement(movedDistance);
		}
	}

	/// <summary>
	/// Manually updates this wheel with the specified movedDistance.
	/// </summary>
	/// <param name="movedDistance">The movedDistance in meters.</param>
	public void UpdateMovement(float movedDistance)
	{
		if (movedDistance != 0)
		{
			// The angle is the distance rolled divided by the radius. For example, 1 m with radius
			// 0.5 is 2 rad, about 114.6°.
			float distanceRad = movedDistance / fullRadius;
			float distanceDeg = distanceRad * Mathf.Rad2Deg;
			transform.Rotate(distanceDeg, 0, 0);
		}
	}
}
