/*
 * Adds equipment to the dance through the nemie's NemieEquipHelper. Items are worn either from
 * Initialize to Abort or only between StartDancing and StopDancing, depending on
 * equipAtInitialize. The equipped objects are kept in a list that is handed back for unequipping
 * and then cleared.
 */
using System.Collections.Generic;
using UnityEngine;

public class NemieEquipDanceBehaviour : NemieDanceBehaviour
{
	public bool equipAtInitialize;
	public NemieEquipHelper.EquipPrefab [] equipPrefabs;

	private List<GameObject> spawnedObjects = new List<GameObject>();
	private NemieEquipHelper equipHelper;

	public override void Initialize( Nemie me, Nemie other, float activeTime )
	{
		base.Initialize( me, other, activeTime );
		
		this.equipHelper = me.GetComponent<NemieEquipHelper>();
		if ( equipAtInitialize )
		{
			EquipAllItems();
		}
	}

	public override void Abort()
	{
		// When equipAtInitialize is false, the base Abort still calls StopDancing if the dance is
		// running, and that unequips.
		if ( equipAtInitialize )
		{
			UnequipAllItems();
		}
		
		base.Abort();
	}
	
	protected override void StartDancing()
	{
		base.StartDancing();
		
		if ( !equipAtInitialize )
		{
			EquipAllItems();
		}
	}
	
	protected override void StopDancing()
	{
		if ( !equipAtInitialize )
		{
			UnequipAllItems();
		}

		base.StopDancing();
	}

	private void EquipAllItems()
	{
		for ( int i = 0; i < equipPrefabs.Length; i++ )
		{
			// equipHelper is fetched in Initialize, so equipping needs Initialize to have run
			// first.
			GameObject gob = equipHelper.EquipItem( equipPrefabs[i] );
			this.spawnedObjects.Add( gob );
		}
	}
	
	private void UnequipAllItems()
	{
		this.equipHelper.UnequipItems( this.spawnedObjects );
		// The list is cleared so that the next equip starts fresh.
		this.spawnedObjects.Clear();
	}
}
