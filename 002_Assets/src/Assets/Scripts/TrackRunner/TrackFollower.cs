using UnityEngine;

/// <summary>
/// Moves this transform along the specified track, with optional acceleration,
/// snapping to ground position, and making the obect look forwards on the track.
/// </summary>
public class TrackFollower : MonoBehaviour, IResetable
{
	/// <summary>
	/// One track event. It fires when s passes eventTime, and the whole object is passed to the
	/// receiver method named eventName.
	/// </summary>
	[System.Serializable]
	public class Event
	{
		public string eventName = "OnEvent";
		public float eventTime = 1f;
		public float floatValue = 0f;
		public string strValue = string.Empty;
		public int intValue = 0;
	}

	public enum RotationMode
	{
		None,
		FollowTrack,
		FollowDefined,
		FollowGround,
		RotateY
	}

	/// <summary>
	/// The spline which the transform will follow.
	/// </summary>
	public Track track;
	/// <summary>
	/// If set, the spline will be traversed in the opposite end.
	/// </summary>
	public bool backwards = false;

	// Movement
	/// <summary>
	/// The target speed along the track.
	/// </summary>
	public float speed = 0.1f;
	/// <summary>
	/// The lowest speed along the track.
	/// </summary>
	public float minSpeed = 0.1f;
	/// <summary>
	/// If set, the transform will move over the track with a spline approximation and stepSize.
	/// </summary>
	public bool constantSpeed = false;
	/// <summary>
	/// The spline step size used when moving with "constantSpeed" enabled.
	/// </summary>
	public float stepSize = 0.01f;
	/// <summary>
	/// The minimum spline step size used when moving with "constantSpeed" enabled.
	/// </summary>
	public float minStepSize = 0.01f;
	/// <summary>
	/// The position along the track at which to start.
	/// </summary>
	public float startS = 0f;
	/// <summary>
	/// If enabled the transform will accelerate when starting.
	/// </summary>
	public bool useAcceleration = false;
	/// <summary>
	/// The acceleration value used when "useAcceleration" is enabled.
	/// </summary>
	public float acceleration = 1f;
	/// <summary>
	/// The acceleration value used when entering a dead end and "useAcceleration" is enabled.
	/// </summary>
	public float deacceleration = 1f;

	// Collision Settings
	/// <summary>
	/// If enabled this transform will be raycasted towards the ground when moving.
	/// </summary>
	public bool snapToGround = false;
	/// <summary>
	/// The max distance between the ground and transform. Will cull the snapping if the snapping distance is too big.
	/// </summary>
	public float snappingDistance = 3f;
	/// <summary>
	/// The valid snapping layers.
	/// </summary>
	public LayerMask snappingMask;

	// Rotation
	/// <summary>
	/// How the rotation is handled when moving.
	/// 
	/// FollowTrack: 	The rotation is made to match the direction of the track spline.
	/// FollowDefined:	The rotation is made to match a separate set of predetermined rotation markers.
	/// FollowGround:	The rotation is made to match the direction of the track spline, but the vertical axis is eliminated.
	/// RotateY:		The rotation around the vertical axis is made to match the direction of the track spline. The other axises are not affected.
	/// </summary>
	public RotationMode rotationMode = RotationMode.None;
	/// <summary>
	/// If enabled the transform will keep rotating to match the track spline when it reaches the end of the spline even though it has stopped moving.
	/// </summary>
	public bool keepRotatingAtEnd = false;
	/// <summary>
	/// If enabled the transform will be smoothed towards the target position.
	/// Used for smooth third-person camera movement.
	/// </summary>
	public bool interpolatePosition = false;
	/// <summary>
	/// If enabled the transform will be smoothed towards the target rotation.
	/// </summary>
	public bool interpolateRotation = false;
	/// <summary>
	/// The target smoothing time when "intepolatePosition" or "interpolateRotation" is enabled.
	/// </summary>
	public float interpolationTime = 1f;
	/// <summary>
	/// If enabled the transform will be moved in lateUpdate, instead of update.
	/// </summary>
	public bool moveWithLateUpdate = false;
	/// <summary>
	/// If enabled the transform that is mirrored will be the first child rather than the root.
	/// </summary>
	public bool useFirstChildGroundFollowTrans = false;
	/// <summary>
	/// The transform that should be used when the RotationMode is set to "FollowGround".
	/// </summary>
	public Transform groundFollowTransform;
	public float groundRotationSpeed = 60;

	public FourWheelTracker fourWheelTracker;
	public GameObject eventReceiver;
	public Event[] events;

	private float awakeSpeed;
	private Track awakeTrack;

	private float currentSpeed;
	private float s;
	private float lastPositionUpdateS = -1f;
	private bool hasReachedEnd = false;

	private Vector3 currentTrackPosition = Vector3.zero;
	private Vector3 currentTrackVelocity = Vector3.zero;
	private Quaternion currentTrackRotation = Quaternion.identity;
	private float sVelocity = 0f;
	private Vector3 velocity = Vector3.zero;
	private Vector3 rotVelocity = Vector3.zero;
	private Vector3 rotUpVelocity = Vector3.zero;

	private int lastChildCount = -1;

	public bool ReachedEnd
	{
		get { return track == null || hasReachedEnd; }
	}
	public float CurrentSpeed
	{
		get { return currentSpeed; }
		set { currentSpeed = value; }
	}
	public float SValue
	{
		get { return s; }
	}

	protected void Awake() 
	{
		// Speed and track are stored so that ResetScript can restore them after they are changed
		// at runtime.
		awakeSpeed = speed;
		awakeTrack = track;
		s = startS;
		currentTrackPosition = transform.position;
	}

	protected void Update() 
	{
		if (!moveWithLateUpdate)
		{
			UpdateMovement();
		}
	}

	protected void LateUpdate() 
	{
		if (moveWithLateUpdate)
		{
			UpdateMovement();
		}
	}

	/// <summary>
	/// Teleports the transform to the first position of the track.
	/// </summary>
	public void TeleportToBeginning()
	{
		if (track != null)
		{
			if (backwards)
			{
				TeleportToS(track.splinePathLength);
			}
			else
			{
				TeleportToS(0f);
			}
		}
	}
	/// <summary>
	/// Teleports the transform to the last position of the track.
	/// </summary>
	public void TeleportToEnd()
	{
		if (track != null)
		{
			if (backwards)
			{
				TeleportToS(0f);
			}
			else
			{
				TeleportToS(track.splinePathLength);
			}
		}
	}
	/// <summary>
	/// Teleports the transform to a position on the track.
	/// </summary>
	/// <param name="s">The position along the track.</param>
    public void TeleportToS(float s)
    {
		// SetS marks the new s as already applied. Restoring the previous value makes
		// UpdateMovement see a change, so it refreshes the track velocity and rotation as well as
		// the position.
		float origS = lastPositionUpdateS;
        SetS(s);
		lastPositionUpdateS = origS;
		s = this.s;
		bool posFlag = interpolatePosition;
		bool rotFlag = interpolateRotation;
		bool endFlag = keepRotatingAtEnd;
		// With interpolation off, the transform jumps straight to the target. Forcing
		// keepRotatingAtEnd applies the rotation even at a track end.
		interpolatePosition = false;
		interpolateRotation = false;
		keepRotatingAtEnd = true;
		UpdateMovement();
		interpolatePosition = posFlag;
		interpolateRotation = rotFlag;
		keepRotatingAtEnd = endFlag;
		// UpdateMovement may have moved s on by one frame of travel, so put back the wrapped
		// target value.
		this.s = s;
	}

	/// <summary>
	/// Sets the position of this transform directly to the first position of the track (without teleporting)
	/// </summary>
	public void SetToBeginning()
	{
		if (track != null)
		{
			if (backwards)
			{
				SetS(track.splinePathLength);
			}
			else
			{
				SetS(0);
			}
		}
	}
	/// <summary>
	/// Sets the position of this transform directly to the last position of the track (without teleporting)
	/// </summary>
	public void SetToEnd()
	{
		if (track != null)
		{
			if (backwards)
			{
				SetS(0);
			}
			else
			{
				SetS(track.splinePathLength);
			}
		}
	}
	/// <summary>
	/// Sets the position of this transform directly to a position on the track (without teleporting)
	/// </summary>
	/// <param name="s">The position along the track.</param>
	public void SetS(float s)
	{
		hasReachedEnd = false;
		this.s = s;
		if (track != null)
		{
			this.s = track.WrapS(this.s);
			currentTrackPosition = track.GetWorldPositionAtIndex(this.s);
		}
		// Marking s as applied keeps UpdateMovement from querying the track again until s moves.
		lastPositionUpdateS = this.s;
	}
	
	protected void UpdateMovement()
	{
		bool posChanged = false;

		// The scan runs only while no ground transform is set and only when the child count
		// changes. The first child with an Animator, PlayerAnimationControl or DinosaurActor is
		// used.
		if (useFirstChildGroundFollowTrans && groundFollowTransform == null && lastChildCount != transform.childCount)
		{
			lastChildCount = transform.childCount;
			for (int i=0; i<lastChildCount; ++i)
			{
				var child = transform.GetChild(i);
				if (child.GetComponent<Animator>() || child.GetComponent<PlayerAnimationControl>() || child.GetComponent<DinosaurActor>())
				{
					groundFollowTransform = child;
					break;
				}
			}
		}
		
		if (track != null)
		{
			int splineWrapLength = track.splinePathLength;
			if (!hasReachedEnd)
			{
				if (useAcceleration && speed > 0)
				{
					if (track.loopable)
					{
						if (currentSpeed < speed)
						{
							currentSpeed += acceleration * Time.deltaTime;
							if (currentSpeed > speed)
							{
								currentSpeed = speed;
							}
						}
					}
					else
					{
						// On an open track, speed up while the end is far away, and brake toward
						// minSpeed once the remaining s is within braking distance.
						Vector3 endPos = backwards ? track.startPos : track.endPos;
						float dist = (currentTrackPosition - endPos).magnitude;
						// With currentSpeed at 0 and a nonzero distance this is infinity, so the
						// follower accelerates.
						float estTime = dist / currentSpeed;
						// decTime is the time needed to stop from currentSpeed, and decS is the s
						// covered in that time at the current rate. Example: speed 4 and
						// deacceleration 2 give 2 s; with sVelocity 4, decS is 8.
						float decTime = currentSpeed / deacceleration;
						float decS = Mathf.Abs(sVelocity) * decTime;
						// This is the s still left to the end being approached: s itself when
						// going backwards, and length minus s otherwise.
						float currentS = backwards ? this.s : splineWrapLength - this.s;
						if (estTime > decTime || currentS >= decS)
						{
							if (currentSpeed < speed)
							{
								currentSpeed += acceleration * Time.deltaTime;
								if (currentSpeed > speed)
								{
									currentSpeed = speed;
								}
							}
						}
						else if (currentSpeed > minSpeed)
						{
							currentSpeed -= deacceleration * Time.deltaTime;
							if (currentSpeed < minSpeed)
							{
								currentSpeed = minSpeed;
							}
						}
					}
				}
				else
				{
					currentSpeed = speed;
				}
			}

			float prevS = s;
			// Near-zero speeds skip movement, so a stopped follower neither moves nor changes
			// hasReachedEnd.
			if (Mathf.Abs(currentSpeed) > 0.0001f)
			{
				if (constantSpeed)
				{
					UpdateSConstant();
				}
				else
				{
					if (backwards)
					{
						s -= Time.deltaTime * currentSpeed;
					}
					else
					{
						s += Time.deltaTime * currentSpeed;
					}
				}

				// Loopable tracks wrap s into 0..length. For example, with length 100, s of 103
				// becomes 3.
				if (track.loopable)
				{
					while (s < 0)
					{
						s += splineWrapLength;
					}
					while (s > splineWrapLength)
					{
						s -= splineWrapLength;
					}
				}
				else if (backwards)
				{
					// Reaching the end stops the follower once and zeroes its speed. Moving back
					// inside clears the flag.
					if (s <= 0)
					{
						if (!hasReachedEnd)
						{
							hasReachedEnd = true;
							currentSpeed = 0;
						}
					}
					else
					{
						hasReachedEnd = false;
					}
				}
				else
				{
					if (s >= splineWrapLength)
					{
						if (!hasReachedEnd)
						{
							hasReachedEnd = true;
							currentSpeed = 0;
						}
					}
					else
					{
						hasReachedEnd = false;
					}
				}
			}

			// The track is queried only when s has moved more than 0.00001 since the last query.
			// sVelocity is that change in s per second and feeds the braking estimate.
			bool requestMovement = Mathf.Abs(s - this.lastPositionUpdateS) > 0.00001f;
			if (requestMovement)
			{
				track.GetWorldPositionAtIndex(s, out currentTrackPosition);
				track.GetWorldVelocityAtIndex(s, out currentTrackVelocity);
				track.GetWorldRotationAtIndex(s, out currentTrackRotation);
				sVelocity = (s - this.lastPositionUpdateS) / Time.deltaTime;
				this.lastPositionUpdateS = s;
			}
			
			Vector3 newPosition = transform.position;
			if (interpolatePosition)
			{
				newPosition = Vector3.SmoothDamp(newPosition, currentTrackPosition, ref velocity, interpolationTime);
			}
			else
			{
				newPosition = currentTrackPosition;
			}
			// The position is written only when it would move more than 0.0001, and this also
			// gates ground snapping.
			if ((Vector3.Distance(newPosition, transform.position) > 0.0001f))
			{
				posChanged = true;
			}

			if (keepRotatingAtEnd || !hasReachedEnd)
			{
				if (rotationMode == RotationMode.FollowTrack || rotationMode == RotationMode.FollowGround) // Follow path
				{
					Vector3 pathV = currentTrackVelocity;
					if (backwards)
					{
						pathV = -pathV;
					}
					if (rotationMode == RotationMode.FollowGround)
						pathV.y = 0;

					// Skips LookRotation with a zero vector, which occurs in FollowGround on a
					// vertical stretch of track.
					if (pathV.sqrMagnitude > 0.0f)
					{
						if (interpolateRotation)
						{
							Quaternion targetRatation = Quaternion.LookRotation(pathV);
							transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, targetRatation, ref rotVelocity, ref rotUpVelocity, interpolationTime);
						}
						else
						{
							transform.rotation = Quaternion.LookRotation(pathV);
						}
					}
				}
				else if (rotationMode == RotationMode.FollowDefined)
				{
					if (interpolateRotation)
					{
						Quaternion targetRatation = currentTrackRotation;
						transform.rotation = Utility.QuaternionSmoothDamp(transform.rotation, targetRatation, ref rotVelocity, ref rotUpVelocity, interpolationTime);
					}
					else
					{
						transform.rotation = currentTrackRotation;
					}
				}
				else if (rotationMode == RotationMode.RotateY)
				{
					Vector3 pathV = currentTrackVelocity;
					if (backwards)
					{
						pathV = -pathV;
					}
					if (rotationMode == RotationMode.FollowGround)
						pathV.y = 0;

					if (interpolateRotation)
					{
						// Only the yaw follows the track. The transform keeps its current pitch
						// and roll.
						Vector3 rot = Quaternion.LookRotation(pathV).eulerAngles;
						Vector3 currentEuler = transform.eulerAngles;
						currentEuler.y = Mathf.SmoothDampAngle(currentEuler.y, rot.y, ref rotVelocity.y, interpolationTime);
						transform.rotation = Quaternion.Euler(currentEuler);
					}
					else
					{
						Vector3 rot = Quaternion.LookRotation(pathV).eulerAngles;
						Vector3 currentEuler = transform.eulerAngles;
						currentEuler.y = rot.y;
						transform.rotation = Quaternion.Euler(currentEuler);
					}
				}
			}

			// An event fires when eventTime lies between prevS and s, or when s wrapped this
			// frame. Example on a loop: prevS 98 and s 7 fire an event at 5.
			if (events != null && events.Length > 0)
			{
				if (backwards)
				{
					for (int i=0; i<events.Length; ++i)
					{
						if (events[i].eventTime > s)
						{
							if (prevS > events[i].eventTime || prevS < s)
							{
								OnTrackEvent(events[i]);
							}
						}
					}
				}
				else
				{
					for (int i=0; i<events.Length; ++i)
					{
						if (events[i].eventTime < s)
						{
							if (prevS < events[i].eventTime || prevS > s)
							{
								OnTrackEvent(events[i]);
							}
						}
					}
				}
			}

			if (posChanged)
			{
				if (snapToGround)
				{
					if (fourWheelTracker != null)
					{
						transform.position = newPosition;
						fourWheelTracker.KeepOnGround(snappingMask, snappingDistance);
					}
					else
					{
						// The ray starts half of snappingDistance above the track point and
						// reaches half of it below. With no hit, the transform keeps its previous
						// position this frame.
						Vector3 origin = newPosition + Vector3.up * snappingDistance * 0.5f;
						float dist = snappingDistance;
						RaycastHit hitInfo;
						LayerMask layerMask = snappingMask;
						if (Physics.Raycast(new Ray(origin, Vector3.down), out hitInfo, dist, layerMask))
						{
							transform.position = hitInfo.point;

							if (rotationMode == RotationMode.FollowGround && groundFollowTransform != null)
							{
								Vector3 groundNormal = hitInfo.normal;
								groundNormal.y = 0f;
								groundNormal = groundNormal.normalized;
								Vector3 currentForward = transform.forward;
								currentForward.y = 0f;
								currentForward = currentForward.normalized;
								// factor is the cosine between the flattened heading and the
								// flattened ground normal. Pitch is full when heading straight
								// along the slope and zero when crossing it sideways.
								float factor = Vector3.Dot(currentForward, groundNormal);
								// 57.29578 converts radians to degrees, the same value as
								// Mathf.Rad2Deg.
								float pitchRot = 57.29578f * (Mathf.PI / 2 - Mathf.Tan(hitInfo.normal.y));
								Quaternion groundRot = Quaternion.Euler(pitchRot * factor, 0, 0);
								// Turns at most groundRotationSpeed degrees per second.
								groundFollowTransform.localRotation = Quaternion.RotateTowards(groundFollowTransform.localRotation, groundRot, groundRotationSpeed * Time.deltaTime);
							}
						}
					}
				}
				else
				{
					transform.position = newPosition;
				}
			}
		}
	}

	/// <summary>
	/// Steps s in small increments until the track point is currentSpeed * deltaTime away from the
	/// current position, so speed is measured in world units. Squared distances avoid a square
	/// root. It takes at most 500 steps, and if the first step already goes too far, s is left
	/// unchanged.
	/// </summary>
	private void UpdateSConstant()
	{
		float dist = 0;
		int loopCounter = 0;
		float deltaTime = Time.deltaTime;
		float distV = currentSpeed * deltaTime;
		distV *= distV;
		// Lerp clamps its factor to 0..1. Example: minStepSize 0.002, stepSize 0.01 and half speed
		// give 0.006, which is then scaled by deltaTime.
		float desiredStep = Mathf.Lerp(minStepSize, stepSize, currentSpeed / speed);
		double step = desiredStep * deltaTime;
		if (backwards)
		{
			step = -step;
		}
		Vector3 prevPosition;
		double lastFoundS = s;
		bool found = false;
		float splinePathLength = track.splinePathLength;
		bool isLoopable = track.loopable;
		while (loopCounter < 500)
		{
			float tempS = (float)(lastFoundS + step);
			track.GetWorldPositionAtIndex(tempS, out prevPosition);
			dist = (prevPosition - currentTrackPosition).sqrMagnitude;
			loopCounter++;
			if (dist < distV)
			{
				found = true;
				lastFoundS = tempS;
				// On an open track, moving forward stops s at the path length.
				if (!isLoopable && lastFoundS >= splinePathLength)
				{
					lastFoundS = splinePathLength;
					break;
				}
			}
			else
			{
				break;
			}
		}
		if (found)
		{
			s = (float)lastFoundS;
		}
	}

	private void OnTrackEvent(Event ev)
	{
		if (eventReceiver != null)
		{
			// With the default options, Unity logs an error if no component on the receiver has a
			// method named eventName.
			eventReceiver.SendMessage(ev.eventName, ev);
		}
	}

	/// <summary>
	/// Resets this script completely.
	/// </summary>
	public void ResetScript()
	{
		// The teleport uses the current track before awakeTrack is restored. currentSpeed is
		// zeroed afterwards, so acceleration restarts from rest.
		if (track != null && track.isInitialized)
		{
			TeleportToBeginning();
		}

		speed = awakeSpeed;
		track = awakeTrack;

		currentSpeed = 0;
	}
}
