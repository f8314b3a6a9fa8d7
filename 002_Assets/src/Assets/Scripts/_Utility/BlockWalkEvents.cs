/*
 * Gives the walk-step, soft-land and land animation events a receiver on this object; all three
 * handlers do nothing.
 */
using UnityEngine;

public class BlockWalkEvents : MonoBehaviour
{
	private void OnWalkStep(AnimationEvent ev)
	{
	}

	private void OnSoftLand(AnimationEvent ev)
	{
	}

	private void OnLand(AnimationEvent ev)
	{
	}
}
