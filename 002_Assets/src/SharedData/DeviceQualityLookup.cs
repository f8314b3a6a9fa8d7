/*
 * Picks a quality tier for the running device. A model name listed exactly in one of the device
 * lists wins; otherwise the hardware is tested against the tier minimums, from high down to low.
 * The limits and lists are set as asset data. If no listed model matches and no tier's minimums
 * are met, QUALITY_UNKNOWN is returned.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeviceQualityLookup : ScriptableObject
{
    public enum QualityLevel
    {
        /// <summary>
        /// Returned when no list or limit matches; as the first member, it is also the enum's
        /// default value.
        /// </summary>
        QUALITY_UNKNOWN,
        QUALITY_LOW,
        QUALITY_MID,
        QUALITY_HIGH
    }

    [Serializable]
    class QualityLimits
    {
        [Tooltip("Device need at least this amount of cores to qualify for quality level.")]
        [SerializeField]
        private int cores;

        [Tooltip("Device need at least this amount of memory to qualify for quality level.")]
        [SerializeField]
        private int memory;

        [Tooltip("Device need at least this amount of video memory to qualify for quality level.")]
        [SerializeField]
        private int videoMemory;

        [Tooltip("Device need at least this shader level to qualify for quality level.")]
        [SerializeField]
        private int shaderLevel;

        /// <summary>
        /// Every check is ANDed in, so the tier passes only when all four SystemInfo readings reach
        /// their minimums; one shortfall fails it.
        /// </summary>
        internal bool IsSupported()
        {
            bool result = true;

            int availableCores = SystemInfo.processorCount;

            result &= (availableCores >= cores);

            // SystemInfo reports system and graphics memory in megabytes, so the memory and
            // videoMemory limits are in megabytes too.
            int availableMemory = SystemInfo.systemMemorySize;

            result &= (availableMemory >= memory);

            int availableVideoMemory = SystemInfo.graphicsMemorySize;

            result &= (availableVideoMemory >= videoMemory);

            int availableShaderLevel = SystemInfo.graphicsShaderLevel;

            result &= (availableShaderLevel >= shaderLevel);

            return result;
        }
    }

    [Header("Quality Level Limits")]
    [SerializeField]
    [Tooltip("Low quality requirements")]
    private QualityLimits lowLevelLimits = new QualityLimits();
    [SerializeField]
    [Tooltip("Mid quality requirements")]
    private QualityLimits midLevelLimits = new QualityLimits();
    [SerializeField]
    [Tooltip("High quality requirements")]
    private QualityLimits highLevelLimits = new QualityLimits();

    [Header("Defined Devices")]
    [SerializeField]
    [Tooltip("Defined high quality devices")]
    private List<string> highLevelDevices = new List<string>();
    [SerializeField]
    [Tooltip("Defined mid quality devices")]
    private List<string> midLevelDevices = new List<string>();
    [SerializeField]
    [Tooltip("Defined low quality devices")]
    private List<string> lowLevelDevices = new List<string>();

    public QualityLevel GetQualityLevel()
    {
        string model = SystemInfo.deviceModel;
        DeviceType type = SystemInfo.deviceType;

        // A listed model overrides the hardware checks entirely, even if its hardware would reach
        // a higher tier.
        QualityLevel qualityLevel = GetUserDefinedLevel(model);

        // Tiers are tried from high first, so a device that meets several sets of minimums gets
        // the highest one.
        if ( qualityLevel == QualityLevel.QUALITY_UNKNOWN)
        {
            // Check requirements
            if (highLevelLimits.IsSupported())
                qualityLevel = QualityLevel.QUALITY_HIGH;
            else if (midLevelLimits.IsSupported())
                qualityLevel = QualityLevel.QUALITY_MID;
            else if(lowLevelLimits.IsSupported())
                qualityLevel = QualityLevel.QUALITY_LOW;
        }

        return qualityLevel;
    }

    private QualityLevel GetUserDefinedLevel(string model)
    {
        QualityLevel qualityLevel = QualityLevel.QUALITY_UNKNOWN;

        // The lists are checked high, mid, then low, so a model present in several lists takes the
        // highest. Matching is exact and case-sensitive.
        if (highLevelDevices.Contains(model))
            qualityLevel = QualityLevel.QUALITY_HIGH;
        else if (midLevelDevices.Contains(model))
            qualityLevel = QualityLevel.QUALITY_MID;
        else if (lowLevelDevices.Contains(model))
            qualityLevel = QualityLevel.QUALITY_LOW;

        return qualityLevel;
    }
}
