/*
 * Ground surface kinds with explicit values 0 to 8, with Unknown last.
 */
using UnityEngine;

public enum GroundTypes {
	Snow  = 0,
	Ice  = 1,
	Grass = 2,
	Sand = 3,
	Wood = 4,
	Dirt = 5,
	Stone = 6,
	Water = 7,
	Unknown = 8
}
