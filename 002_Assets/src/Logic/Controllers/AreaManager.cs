/*
 * Keeps a serialized table of areas, each naming its scene group and neighbouring areas, indexed
 * by area name for static lookup. Only the first AreaManager to wake serves the static lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is a reference class for allowing script's to query for the next scene (area) and the previous scene.
/// </summary>
public class AreaManager : MonoBehaviour
{
	[Serializable]
	public class AreaInfo
	{
		public string areaName;
		public string sceneGroup;
		public string nextSceneGroup;
		public string previousSceneGroup;
		public string nextAreaName;
		public string previousAreaName;
		public string nextStoryAreaName;
		public string previousStoryAreaName;
	}

	[SerializeField] private AreaInfo[] areas;

	Dictionary<string, AreaInfo> areasByName = new Dictionary<string, AreaInfo>();

	static AreaManager instance = null;

	private void Awake()
	{
		if ( instance == null )
		{
			instance = this;
		}

		for ( int i = 0; i < areas.Length; ++i )
		{
			// Add throws on a duplicate areaName, so each name in the array must be unique.
			areasByName.Add( areas[i].areaName, areas[i] );
		}
	}

	public static AreaInfo GetAreaInfo( PlayerActionArea area )
	{
		return GetAreaInfo( area.name );
	}

	public static AreaInfo GetAreaInfo( string areaName )
	{
		AreaInfo areaInfo;
		// Returns null when no manager has woken yet or the name is not registered.
		if ( instance != null && instance.areasByName.TryGetValue( areaName, out areaInfo ) )
		{
			return areaInfo;
		}
		else
		{
			return null;
		}
	}
}
