// Stand-in for Unity's AudioClip and audio enums (UnityEngine): a clip is only a length; no samples, nothing is heard.
namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public sealed class AudioClip : Object
    {
        [SerializeField] float m_Length = 0f;

        public float length { get { return m_Length; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
    }
}
