/*
 * Classifies the camera's pixel aspect ratio as a ScreenRatios value in Awake and stores it, with
 * the raw ratio, in static properties. It also sets the camera's orthographic size from that
 * class. isWideScreen and orthoSize then let other code read the result without a camera
 * reference.
 */
using UnityEngine ;

[RequireComponent(typeof(Camera))]
public class CameraRatioSelector : MonoBehaviour {
	/// <summary>
	/// Any ratio other than the three Normal values counts as widescreen, including the fallback
	/// Wide16x9.
	/// </summary>
	public static bool	isWideScreen { get { return screenRatio != ScreenRatios.Normal4x3 && screenRatio != ScreenRatios.Normal5x4 && screenRatio != ScreenRatios.Normal3x2 ; } }
	public static ScreenRatios	screenRatio { get ; private set ; }
	public static float	ratio { get ; private set ; }
	public const float	WidescreenOrthoSize = 360 ;
	public const float	NormalOrthoSize = 460 ;
	public static float	orthoSize { get { return isWideScreen ? WidescreenOrthoSize : NormalOrthoSize ; } }
	
	public static bool	isMobile { get { return true ; } }
	
	void	Awake() {
		float aspectRatio ;
		screenRatio = GetCurrentRatio(GetComponent<Camera>(), out aspectRatio) ;
		ratio = aspectRatio ;
		if (isWideScreen) {
			GetComponent<Camera>().orthographicSize = WidescreenOrthoSize ;
		} else {
			GetComponent<Camera>().orthographicSize = NormalOrthoSize ;
		}
	}
	
	public static ScreenRatios	GetCurrentRatio(Camera camera) {
		float	aspectRatio ;
		return GetCurrentRatio(camera, out aspectRatio) ;
	}
	
	/// <summary>
	/// A known ratio matches when it is within 0.01 of the measured one. For example, 1024x768
	/// gives 1.333 and returns Normal4x3, while 1920x1080 gives 1.778, matches none and falls
	/// through to Wide16x9.
	/// </summary>
	public static ScreenRatios	GetCurrentRatio(Camera camera, out float aspectRatio) {
		aspectRatio = (float)camera.pixelWidth / camera.pixelHeight ;
		if (Mathf.Abs(4f/3f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Normal4x3 ;
		}
		if (Mathf.Abs(16f/10f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Wide16x10 ;
		}
		if (Mathf.Abs(5f/4f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Normal5x4 ;
		}
		if (Mathf.Abs(5f/3f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Wide5x3 ;
		}
		if (Mathf.Abs(3f/2f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Normal3x2 ;
		}
		if (Mathf.Abs(15f/10f - aspectRatio) <= 0.01f) {
			return ScreenRatios.Wide15x10 ;
		}
		// Default
		return ScreenRatios.Wide16x9 ;
	}
}
