/*
 * Base for components that report whether a condition is currently met.
 */
using UnityEngine;

public abstract class Requirement : MonoBehaviour
{
	public abstract bool IsAccomplished();
}
