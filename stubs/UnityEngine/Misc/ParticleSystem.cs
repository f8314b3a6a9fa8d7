// Stand-in for Unity's ParticleSystem (UnityEngine): play state timed from Time.time (play on awake, duration, loop,
// children) and the main module's settings are kept; no particles exist.
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
    /// <summary>
    /// Only a single constant color is held here, while Unity's MinMaxGradient also has gradient
    /// and random-between modes.
    /// </summary>
    public sealed class ParticleSystem : Component
    {
        static readonly List<ParticleSystem> live = new List<ParticleSystem>();

        [SerializeField] bool m_Looping = true;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] float m_Duration = 5f;
        [SerializeField] MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        bool playing, awakeChecked;
        float startTime;

        public struct MinMaxGradient
        {
            [SerializeField] Color m_Color;

            public MinMaxGradient(Color color) { m_Color = color; }

            public Color color { get { return m_Color; } set { m_Color = value; } }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) { this.system = system; }

            public bool loop { get { return system.m_Looping; } set { system.m_Looping = value; } }
            public bool playOnAwake { get { return system.m_PlayOnAwake; } set { system.m_PlayOnAwake = value; } }
            public float duration { get { return system.m_Duration; } set { system.m_Duration = Mathf.Max(0.05f, value); } }
            public MinMaxGradient startColor { get { return system.m_StartColor; } set { system.m_StartColor = value; } }
        }

        static ParticleSystem() { Runtime.EngineUpdate += Tick; }
        public ParticleSystem() { live.Add(this); }

        public MainModule main { get { return new MainModule(this); } }
        /// <summary>
        /// A non-looping system stops counting as playing once its duration has passed, while Unity
        /// keeps it playing until its last particles die.
        /// </summary>
        public bool isPlaying { get { return playing && gameObject.activeInHierarchy && (m_Looping || Time.time - startTime < m_Duration); } }
        public bool isStopped { get { return !isPlaying; } }
        /// <summary>
        /// This is always false in this stub, which has no Pause, while Unity reports true after
        /// Pause until the system plays again.
        /// </summary>
        public bool isPaused { get { return false; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.awakeChecked = true;
                if (ps.isPlaying)
                    continue;
                ps.playing = true;
                ps.startTime = Time.time;
            }
        }

        public void Stop() { Stop(true); }
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.awakeChecked = true;
                ps.playing = false;
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
                return new[] { this };
            var list = new List<ParticleSystem>();
            foreach (Component c in gameObject.ComponentsInChildren(typeof(ParticleSystem), true))
                list.Add((ParticleSystem)c);
            return list;
        }

        // Play on awake: a system is checked once when first seen active (again after being deactivated).
        static void Tick(float deltaTime)
        {
            for (int i = live.Count - 1; i >= 0; i--)
            {
                ParticleSystem ps = live[i];
                if (!ps)
                {
                    live.RemoveAt(i);
                    continue;
                }
                if (!ps.gameObject.activeInHierarchy)
                {
                    ps.awakeChecked = false;
                    ps.playing = false;
                    continue;
                }
                if (ps.awakeChecked)
                    continue;
                ps.awakeChecked = true;
                if (ps.m_PlayOnAwake)
                {
                    ps.playing = true;
                    ps.startTime = Time.time;
                }
            }
        }
    }
}
