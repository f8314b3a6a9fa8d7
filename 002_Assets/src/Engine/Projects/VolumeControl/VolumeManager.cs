/*
 * Static helpers to mute or unmute system sounds, acting only in the Windows editor or player on
 * versions other than XP and Vista. Both entry points check IsSupported, then call
 * MuteSystemDevice inside a try block, logging any exception as a warning plus the exception
 * instead of rethrowing it.
 */
using System;
using UnityEngine;

namespace VolumeControl
{
    public static class VolumeManager
    {
        public static void MuteSystemSounds()
        {
            if (IsSupported())
            {
                try
                {
                    MuteSystemDevice(true);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(string.Format("Exception when trying to mute system sound!"));
                    Debug.LogException(exception);
                }
            }
        }

        public static void UnmuteSystemSounds()
        {
            if (IsSupported())
            {
                try
                {
                    MuteSystemDevice(false);
                }
                catch (Exception exception)
                {
                    Debug.LogWarning(string.Format("Exception when trying to unmute system sound!"));
                    Debug.LogException(exception);
                }
            }
        }

        private static bool IsSupported()
        {
            bool supported;

            string os;
            bool is_windows_xp;
            bool is_windows_vista;

            // Non-Windows platforms return false without reading the OS string.
            supported = (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer);
            if (supported)
            {
                os = SystemInfo.operatingSystem;
                // A substring match on SystemInfo.operatingSystem, so any OS string containing
                // "Windows XP" or "Windows Vista" is reported unsupported.
                is_windows_xp = os.Contains("Windows XP");
                is_windows_vista = os.Contains("Windows Vista");
                supported = !is_windows_xp && !is_windows_vista;
            }

            return supported;
        }

        private static void MuteSystemDevice(bool mute)
        {
        }
    }
}
