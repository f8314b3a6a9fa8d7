/*
 * Sends the nemie to paint nearby paintable objects one at a time. Initialize collects the
 * unpainted PencilPaintableObjects that are within range and, if required, inside the farm
 * camera's view, then randomly trims that list to the maximum count. Each update either draws a
 * random object from the queue or glides toward the current one. Once close enough it calls
 * OnPencilPaint and clears the target so the next update picks another. An empty queue ends the
 * behaviour through Abort.
 */
using UnityEngine;
using System.Collections.Generic;

public class NemiePencilBehavior : NemieBehaviour
{
	public GameObject paintingParticleEffect = null;
    private PencilPaintableObject currentObject = null;

	private List<PencilPaintableObject> paintableObjectsQueue = new List<PencilPaintableObject>();

    public float moveToTargetSpeed = 2.5f;
    public float rotationSpeed = 1f;

    public int maximumPaintObjectCount = 5;
	public float maximumPaintObjectsRange = 6f;
    public float minimumPaintDistance = 1f;

    public bool requirePaintObjectsInView = true;

	protected override bool RequireOtherNemie { get { return false; } }

	private Vector3 currentVelocity = Vector3.zero;

	public override void Initialize (Nemie nemie, Nemie[] nemies)
	{
		// Uses a fixed active time of 10 and no partner nemie.
		Initialize(nemie, null, 10);
	}
	
	public override void Initialize (Nemie me, Nemie other, float activeTime)
	{
		base.Initialize(me, other, activeTime);

		currentVelocity = Vector3.zero;

		PencilPaintableObject[] paintObjects = GameObject.FindObjectsOfType<PencilPaintableObject>();

		paintableObjectsQueue.Clear();

		Camera farmCamera = GlobalFarmManagers.instance.farmCamera.camera;

		Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(farmCamera);

		for(int i = 0; i < paintObjects.Length; i++)
		{
			// When requirePaintObjectsInView is false the frustum test is skipped and every object
			// counts as in view; otherwise the renderer bounds must touch the camera frustum.
			bool inView = !requirePaintObjectsInView || (GeometryUtility.TestPlanesAABB(frustumPlanes, paintObjects[i].renderer.bounds));

			if(inView)
			{
				bool inRange = Vector3.Distance(transform.position, paintObjects[i].transform.position) <= maximumPaintObjectsRange;

				if(inRange && !paintObjects[i].AlreadyPainted)
				{
					paintableObjectsQueue.Add(paintObjects[i]);
				}
			}
		}

		// Removes random entries rather than the farthest ones, so with 8 candidates and a limit
		// of 5, three arbitrary objects are dropped.
		while(paintableObjectsQueue.Count > maximumPaintObjectCount)
		{
			int index = Random.Range(0, paintableObjectsQueue.Count);
			paintableObjectsQueue.RemoveAt(index);
		}

		// The loop sound plays only when at least one object is queued for painting.
		if(paintableObjectsQueue.Count > 0)
		{
			NemieSoundController nemieSound = me.GetComponentInChildren<NemieSoundController>();

			if(nemieSound != null)
			{
				nemieSound.GetComponent<AudioSource>().PlayOneShot(nemieSound.nemieLoopSound);
			}
		}
	}

    protected override void UpdateBehaviour (float dt)
    {
        if(currentObject == null)
        {
			if(paintableObjectsQueue.Count > 0)
			{
				int index = Random.Range(0, paintableObjectsQueue.Count);
				currentObject = paintableObjectsQueue[index];
				paintableObjectsQueue.RemoveAt(index);
			}
			else
			{
				// Reached once the last queued object has been painted, or on the first update if
				// nothing qualified.
				Abort();
			}
        }
        else
        {
            Vector3 targetPosition = currentObject.transform.position;

			Vector3 toNemie = me.transform.position - targetPosition;

            Vector3 moveDir = toNemie.normalized;

            // The goal point lies on the line from the object toward the nemie, at 0.8 of
            // minimumPaintDistance, so the nemie settles inside the paint threshold; with the
            // default of 1 it aims for 0.8 units away and paints at 1 or less.
            targetPosition += (moveDir * (minimumPaintDistance * 0.8f));

			Quaternion targetRotation = Quaternion.LookRotation(-toNemie.normalized);
           
            // moveToTargetSpeed is passed as SmoothDamp's smooth time, so larger values make the
            // approach slower.
            rigidbody.MovePosition(Vector3.SmoothDamp(rigidbody.position, targetPosition, ref currentVelocity, moveToTargetSpeed));
            rigidbody.MoveRotation(Quaternion.RotateTowards(rigidbody.rotation, targetRotation, rotationSpeed*dt));

			// Zeroing the velocities keeps the physics engine from adding motion on top of the
			// explicit moves.
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = Vector3.zero;

            if(toNemie.magnitude <= minimumPaintDistance)
            {
				if(paintingParticleEffect != null)
				{
					Instantiate(paintingParticleEffect, me.transform.position, paintingParticleEffect.transform.rotation);
				}

                currentObject.OnPencilPaint();
                
                // Clearing the target makes the next update draw a new object or abort.
                currentObject = null;
            }
        }
    }

	public override void Abort ()
	{
        paintableObjectsQueue.Clear();
        currentObject = null;
		base.Abort();
	}
}
