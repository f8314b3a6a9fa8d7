/*
 * Per-splash override of how long that splash image stays visible.
 */
using UnityEngine;

public class SplashCustomTime : MonoBehaviour {
	public float visibleTime = 5f;
}
