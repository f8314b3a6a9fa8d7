/*
 * Moves a Nemie up toward the camera, or holds it in place, turns it to face the camera for a
 * while, then returns it to its starting pose and ends the behaviour. With AtScreen it flies for
 * movementTime to a point one unit along the camera ray through its simulateCenterPos viewport
 * point, bobbing and rescaling on the way. It then hovers for flyTime and moves back over
 * movementTime. AtPosition skips the outbound move and only turns. Matching characters in the
 * group each run their own copy at an offset screen point, and equipped prefabs live until Abort.
 */
using UnityEngine;
using System.Collections.Generic;

public class NemieFlyBehaviour : NemieBehaviour
{
	public enum FlyType
	{
		AtPosition,
		AtScreen
	}

	[System.Serializable]
	public class EquipPrefab
	{
		public string slotName;
		public GameObject prefab;
		public Vector3 localOffset = Vector3.zero;
	}

	[System.Serializable]
	public class OtherCharacter
	{
		public string characterName;
		public Vector3 localOffset = Vector3.zero;
	}

	public FlyType flyType;
	public float movementTime = 2.0f;
	public float flyTime = 2.0f;
	public float rotationSpeed = 180.0f;

	public string animTriggerParam;
	public string animBoolParam;

	public int flyFrequency = 1;
	public float offsetY = 0.5f; 

	public EquipPrefab[] equipPrefabs;
	public OtherCharacter[] otherCharacters;

	private float timer;
	private bool isMoving = true;
	private bool isFlying = false;
	private bool isReturning = false;
	private Vector3 startScale = Vector3.zero;
	private Vector3 startPosition = Vector3.zero;
	private Quaternion startRotation = Quaternion.identity;
	private Camera mainCamera;
	private List<GameObject> spawnedObjects = new List<GameObject>();

	protected override bool RequireOtherNemie
	{
		get
		{
			return false;
		}
	}

	public override void Initialize(Nemie nemie, Nemie[] nemies)
	{
		// AtPosition has no outbound move, so with the defaults of 2 and 2 the active time is 6 s
		// for AtScreen and 4 s for AtPosition.
		if (flyType == FlyType.AtScreen)
			activeTime = movementTime * 2.0f + flyTime;
		else
			activeTime = movementTime + flyTime;
		
		Initialize(nemie, null, activeTime);
		
		if (nemies != null)
		{
			foreach (var n in nemies)
			{
				// Each group Nemie whose nemieCharacter matches an otherCharacters entry joins in
				// at this Nemie's screen point plus that entry's offset. Passing a null group
				// stops it from recruiting further Nemies.
				int index = System.Array.FindIndex(otherCharacters,
				                                   e => e.characterName.Equals(n.nemieCharacter));
				
				if (index != -1)
				{
					var nfb = n.GetOrAddComponentInChildren<NemieFlyBehaviour>();
					n.simulateCenterPos = nemie.simulateCenterPos + otherCharacters[index].localOffset;
					
					nfb.Initialize(n, null);
				}
			}
		}
	}
	
	public override void Initialize(Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);
		
		if (equipPrefabs != null)
		{
			for (int i = 0; i < equipPrefabs.Length; i++)
			{
				EquipItem(equipPrefabs[i]);
			}
		}
		
		timer = 0.0f;
		// AtPosition starts directly in the hover phase.
		isMoving = (flyType == FlyType.AtScreen);
		isFlying = false;
		isReturning = false;
		// The start scale, position and rotation are recorded here so the return phase can restore
		// them.
		startScale = me.transform.localScale;
		startPosition = me.transform.position;
		startRotation = me.transform.rotation;
		
		mainCamera = GlobalFarmManagers.instance.farmCamera.camera;
	}
	
	public override void Abort()
	{
		// Destroys the prefabs equipped in Initialize.
		for (int i = 0; i < spawnedObjects.Count; i++)
			GameObject.Destroy(spawnedObjects[i]);

		spawnedObjects.Clear();
		isFlying = false;
		isReturning = false;
		timer = 0.0f;

		base.Abort();
	}
	
	/// <summary>
	/// Attaches prefabs with the same slot and offset rules as NemieEquipHelper.EquipItem, but
	/// tracks clones in this behaviour's own list.
	/// </summary>
	private void EquipItem(EquipPrefab equip)
	{
		if (equip.prefab != null)
		{
			Transform t = string.IsNullOrEmpty(equip.slotName) ? me.transform : me.transform.Search(equip.slotName);
			
			if (t == null)
			{
				Debug.LogWarning("Unable to find the slotname [" + equip.slotName + "] on this nemie.", this);
				t = me.transform;
			}
			
			GameObject clone = GameObject.Instantiate(equip.prefab);
			// Transform local properties will be overridden by the 'parent' space, and we want to retain the prefabs
			// local values, to provide absolute values in the parent space.
	 		Vector3 localPosition = clone.transform.localPosition + equip.localOffset;
			Quaternion localRotation = clone.transform.localRotation; 
			Vector3 localScale = clone.transform.localScale; 
			
			clone.transform.parent = t;
			clone.transform.localPosition = localPosition;
			clone.transform.localRotation = localRotation; 
			clone.transform.localScale = localScale;
			
			spawnedObjects.Add(clone);
		}
	}
	
	protected override void UpdateBehaviour(float dt)
	{
		timer += dt;
		
		if (isMoving)
		{
			var ray = mainCamera.ViewportPointToRay(me.simulateCenterPos);
			// ViewportPointToRay gives a unit direction, so this point sits one unit in front of
			// the camera.
			Vector3 desiredPosition = ray.origin + ray.direction;
			
			Quaternion rot = Quaternion.LookRotation(mainCamera.transform.position - transform.position);
			
			if (timer < movementTime)
			{
				// timer/movementTime, reshaped by scaleInCurve, drives scale, position and
				// rotation together.
				float value = timer / movementTime;

				value = Mathf.Clamp01(me.scaleInCurve.Evaluate(value));
				transform.localScale = Vector3.Lerp(startScale, me.dragDestScale, value);

				Vector3 pos = Vector3.Lerp(startPosition, desiredPosition, value);
				// With flyFrequency 1, sin(timer*pi) rises to 1 at one second and is back to 0 at
				// two. With the default movementTime 2, the bob of up to offsetY therefore ends at
				// zero, matching the snap below.
				transform.position = new Vector3(pos.x, pos.y + Mathf.Sin(timer * Mathf.PI * flyFrequency) * offsetY, pos.z);
				transform.rotation = Quaternion.Lerp(startRotation, rot, value);
			}
			else
			{
				// Snaps to the exact targets and resets the timer so the hover phase starts from
				// zero.
				transform.localScale = me.dragDestScale;
				transform.position = desiredPosition;
				transform.rotation = rot;
				isMoving = false;
				timer = 0.0f;
			}
		}
		else if (isReturning)
		{
			if (timer < movementTime)
			{
				float value = timer / movementTime;
				value = Mathf.Clamp01(me.scaleInCurve.Evaluate(value));
				
				// Only AtScreen moved away, so only it lerps scale and position back. AtPosition
				// only turns back to its start rotation.
				if (flyType == FlyType.AtScreen)
				{
					transform.localScale = Vector3.Lerp(me.dragDestScale, startScale, value);

					var ray = mainCamera.ViewportPointToRay(me.simulateCenterPos);
					Vector3 desiredPosition = ray.origin + ray.direction;

					transform.position = Vector3.Lerp(desiredPosition, startPosition, value);
				}
				
				Quaternion finalRotation = Quaternion.LookRotation(mainCamera.transform.position - transform.position);
				transform.rotation = Quaternion.Lerp(finalRotation, startRotation, value);
			}
			else
			{
				if (flyType == FlyType.AtScreen)
				{
					transform.localScale = startScale;
					transform.position = startPosition;
				}

				transform.rotation = startRotation;
				Abort();
			}
		}
		else
		{
			// While hovering, AtScreen stays pinned to the screen point as the camera moves. Both
			// types keep turning toward the camera at rotationSpeed degrees per second.
			if (flyType == FlyType.AtScreen)
			{
				var ray = mainCamera.ViewportPointToRay(me.simulateCenterPos);
				transform.position = ray.origin + ray.direction;
			}
			
			Quaternion rot = Quaternion.LookRotation(mainCamera.transform.position - transform.position);
			transform.rotation = Quaternion.RotateTowards(transform.rotation, rot, rotationSpeed * dt);
			
			if (timer < flyTime)
			{
				if (!isFlying)
				{
					isFlying = true;
				}
			}
			else
			{
				// Once flyTime has passed, the timer restarts for the return phase.
				isReturning = true;
				timer = 0.0f;
			}
		}
	}
}
