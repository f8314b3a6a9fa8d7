// Stand-in for Unity's AudioSource (UnityEngine): settings are kept and playback is timed from Time.time
// (isPlaying, time, play on awake, one shots, PlayClipAtPoint); nothing is heard.
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        static readonly List<AudioSource> live = new List<AudioSource>();

        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] int m_Priority = 128;
        [SerializeField] float m_SpatialBlend;
        [SerializeField] float m_Spread;
        [SerializeField] float m_DopplerLevel = 1f;
        [SerializeField] float m_MinDistance = 1f;
        [SerializeField] float m_MaxDistance = 500f;
        [SerializeField] AudioRolloffMode m_RolloffMode;
        [SerializeField] bool m_Mute;
        bool playing, awakeChecked;
        float startTime, startOffset, pendingTime, oneShotUntil;

        static AudioSource() { Runtime.EngineUpdate += Tick; }
        public AudioSource() { live.Add(this); }

        public AudioClip clip
        {
            get { return m_Clip; }
            set
            {
                if (value != m_Clip)
                    playing = false;
                m_Clip = value;
            }
        }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public int priority { get { return m_Priority; } set { m_Priority = Mathf.Clamp(value, 0, 256); } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float spread { get { return m_Spread; } set { m_Spread = value; } }
        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }

        // Seconds of clip played since Play(), pitch applied.
        float Elapsed { get { return startOffset + (Time.time - startTime) * Mathf.Abs(m_Pitch); } }

        /// <summary>
        /// Playback is timed by Time.time, so it slows and halts with Time.timeScale; Unity's audio
        /// plays on regardless of the time scale.
        /// </summary>
        public bool isPlaying { get { return playing && m_Clip != null && isActiveAndEnabled && (m_Loop || Elapsed < m_Clip.length); } }

        public float time
        {
            get
            {
                if (!isPlaying)
                    return 0f;
                float t = Elapsed;
                return m_Loop && m_Clip.length > 0f ? t % m_Clip.length : t;
            }
            set
            {
                if (isPlaying)
                {
                    startTime = Time.time;
                    startOffset = Mathf.Max(0f, value);
                }
                else
                    pendingTime = Mathf.Max(0f, value);
            }
        }

        public void Play()
        {
            awakeChecked = true;
            if (m_Clip == null)
                return;
            playing = true;
            startTime = Time.time;
            startOffset = pendingTime;
            pendingTime = 0f;
        }

        public void Stop()
        {
            awakeChecked = true;
            playing = false;
            pendingTime = 0f;
            oneShotUntil = 0f;
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            float pitchAbs = Mathf.Abs(m_Pitch);
            float until = pitchAbs > 0f ? Time.time + clip.length / pitchAbs : float.PositiveInfinity;
            oneShotUntil = Mathf.Max(oneShotUntil, until);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null)
                return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        // Play on awake, as Unity does it: when the source becomes active and enabled (a scene's sources play as it
        // loads, before any Start); a source added at run time has no clip yet then.
        internal void Enabled()
        {
            if (awakeChecked)
                return;
            awakeChecked = true;
            if (m_PlayOnAwake && m_Clip != null)
                Play();
        }

        // Play on awake for a source not yet seen active and enabled (again after being disabled).
        static void Tick(float deltaTime)
        {
            for (int i = live.Count - 1; i >= 0; i--)
            {
                AudioSource s = live[i];
                if (!s)
                {
                    live.RemoveAt(i);
                    continue;
                }
                if (!s.isActiveAndEnabled)
                {
                    if (s.awakeChecked)
                    {
                        s.awakeChecked = false;
                        s.playing = false;
                        s.oneShotUntil = 0f;
                    }
                    continue;
                }
                if (s.awakeChecked)
                    continue;
                s.awakeChecked = true;
                if (s.m_PlayOnAwake && s.m_Clip != null)
                    s.Play();
            }
        }
    }
}
