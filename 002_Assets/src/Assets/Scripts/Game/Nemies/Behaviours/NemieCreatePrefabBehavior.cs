/*
 * Spawns a prefab once at an offset relative to the nemie, registers it with the nemie's parent
 * area if there is one, and can then start a chained behaviour. It is passive and has an empty
 * update.
 */
using UnityEngine;

public class NemieCreatePrefabBehavior : NemieBehaviour
{
	public NemieBehaviour nextBehavior;
	public GameObject prefab;
	public bool randomRotation;
	public Vector3 relativeOffset = Vector3.zero;

	protected override bool RequireOtherNemie {
		get {
			return false;
		}
	}

	protected override bool PassiveBehaviour {
		get {
			return true;
		}
	}

	protected override bool UsePhysics {
		get {
			return false;
		}
	}

	public override void Initialize( Nemie nemie, Nemie[] nemies )
	{
		// Starts only when this component is disabled and the chained behaviour is absent or
		// disabled.
		if ( base.enabled == false )
		{
			if ( nextBehavior == null || nextBehavior.enabled == false )
			{
				this.Initialize( nemie, null, activeTime );
			}
		}
	}

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		base.Initialize( me, other, activeTime );

		if ( prefab != null )
		{
			GameObject go = Object.Instantiate( prefab );

			if ( randomRotation )
			{
				go.transform.rotation = Random.rotation;
			}
			else
			{
				go.transform.rotation = prefab.transform.rotation;
			}

			// The offset uses the nemie's local axes: z is forward, x is right and y is up.
			Vector3 offset = me.transform.forward * relativeOffset.z + me.transform.right * relativeOffset.x + me.transform.up * relativeOffset.y;
			go.transform.position = me.transform.position + offset;

			StoryActionArea area = me.ParentArea;
			if ( area != null )
			{
				area.AddSpawnedObject( go );
			}
		}

		if ( nextBehavior != null )
		{
			// The chained behaviour is started with the two-argument overload and a null nemie
			// list.
			nextBehavior.Initialize( me, null );
		}
	}

	protected override void UpdateBehaviour( float dt )
	{
	}
}
