using UnityEngine;

/// <summary>
/// Settings of the game that are shared by the camera, the player and the story.
/// </summary>
public static class GameSettings
{
    public enum CameraMode
    {
        ZONES,
        FOLLOW,
        FREE,
        SET_POINT,
        RAIL,
        TRACK,
        ZOO,
        NOTHING
    }

    public static CameraMode CameraSetting = CameraMode.ZONES;

    public static bool UseNarrativeVoice = true;
    public static float NarrativeVoiceVolume = 1f;

    public static LayerMask GroundMask = Physics.DefaultRaycastLayers;

    public static bool LimitPlayerMovement = false;
}
