using UnityEngine;

public class QualityManager : ScriptableObject
{
    public enum ShadowMode
    {
        NO_SHADOW,
        SIMPLE_SHADOW,
        FULL_SHADOW
    }

    [System.Serializable]
    class QualityLevel
    {
        public string qualitySettingName = "Simple";
        public ShadowMode shadowMode = ShadowMode.SIMPLE_SHADOW;
        public int sceneBudget = 1000;

        internal int index;
    }

    [System.Serializable]
    class PlatformQualityLevels
    {
        [SerializeField]
        internal QualityLevel lowQualityLevel;
        [SerializeField]
        internal QualityLevel mediumQualityLevel;
        [SerializeField]
        internal QualityLevel highQualityLevel;

        internal void SetupIndex()
        {
            string[] names = QualitySettings.names;

            for (int i = 0; i < names.Length; i++)
            {
                if (string.Compare(names[i], lowQualityLevel.qualitySettingName) == 0)
                    lowQualityLevel.index = i;

                if (string.Compare(names[i], mediumQualityLevel.qualitySettingName) == 0)
                    mediumQualityLevel.index = i;

                if (string.Compare(names[i], highQualityLevel.qualitySettingName) == 0)
                    highQualityLevel.index = i;
            }
        }
    }

    [Header("Android")]
    [SerializeField]
    private PlatformQualityLevels AndroidQualityLevels;
    [Header("iOS")]
    [SerializeField]
    private PlatformQualityLevels IOSQualityLevels;
    [Header("Standalone")]
    [SerializeField]
    private PlatformQualityLevels StandaloneQualityLevels;

    public int CurrentQualityIndex
    {
        get;
        internal set;
    } = -1;

    public static ShadowMode ShadowSettings
    {
        get;
        internal set;
    }

    public static int SceneBudget
    {
        get;
        internal set;
    }

    private PlatformQualityLevels qualityLevels;
    
    private void OnEnable()
    {
        Setup();
    }

    public void Setup()
    {
#if UNITY_IOS
        qualityLevels = IOSQualityLevels;
#elif UNITY_STANDALONE
        qualityLevels = StandaloneQualityLevels;
#else
        qualityLevels = AndroidQualityLevels;
#endif
        qualityLevels.SetupIndex();
    }

    public void SetDeviceLevel(DeviceQualityLookup.QualityLevel level)
    {
        if (qualityLevels == null)
            Setup();

        QualityLevel qualityLevel = null;

        switch (level)
        {
            case DeviceQualityLookup.QualityLevel.QUALITY_LOW:
                qualityLevel = qualityLevels.lowQualityLevel;
                break;
            case DeviceQualityLookup.QualityLevel.QUALITY_MID:
                qualityLevel = qualityLevels.mediumQualityLevel;
                break;
            case DeviceQualityLookup.QualityLevel.QUALITY_HIGH:
                qualityLevel = qualityLevels.highQualityLevel;
                break;
            default:
                qualityLevel = qualityLevels.mediumQualityLevel;
                break;
        }

        if (qualityLevel != null)
        {
            if (CurrentQualityIndex != qualityLevel.index)
            {
                if (QualitySettings.GetQualityLevel() != qualityLevel.index)
                {
                    Debug.Log("Setting quality level: " + qualityLevel.index);
                    QualitySettings.SetQualityLevel(qualityLevel.index, true);
                }

                CurrentQualityIndex = qualityLevel.index;
            }

            ShadowSettings = qualityLevel.shadowMode;
            SceneBudget = qualityLevel.sceneBudget;
        }
    }
}
