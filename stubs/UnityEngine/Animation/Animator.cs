// Stand-in for Unity's Animator, AnimatorStateInfo, RuntimeAnimatorController and Avatar (UnityEngine): parameters,
// layer weights and the cross-faded state are kept (state time from Time.time); nothing is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class Avatar : Object
    {
        /// <summary>
        /// Always true here; Unity gives false for an avatar that is not a valid setup.
        /// </summary>
        public bool isValid { get { return true; } }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path;
        internal float m_NormalizedTime, m_Length;

        public int shortNameHash { get { return m_Name; } }
        public int fullPathHash { get { return m_Path; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_Name || hash == m_Path;
        }
    }

    public class Animator : Behaviour
    {
        const float StateLength = 1f;
        static readonly uint[] crcTable = BuildCrcTable();

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] Avatar m_Avatar;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_LogWarnings = true;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, State> states = new Dictionary<int, State>();

        class State
        {
            internal string name;
            internal float startTime, startNormalized;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public Avatar avatar { get { return m_Avatar; } set { m_Avatar = value; } }
        public float speed { get { return m_Speed; } set { m_Speed = value; } }
        public bool logWarnings { get { return m_LogWarnings; } set { m_LogWarnings = value; } }

        public void SetBool(string name, bool value) { bools[name] = value; }
        public bool GetBool(string name) { return bools.TryGetValue(name, out bool v) && v; }
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) { return floats.TryGetValue(name, out float v) ? v : 0f; }
        public void SetInteger(string name, int value) { ints[name] = value; }
        public int GetInteger(string name) { return ints.TryGetValue(name, out int v) ? v : 0; }
        /// <summary>
        /// A trigger is just a bool that stays true until ResetTrigger; Unity clears a trigger by
        /// itself once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { bools[name] = true; }
        public void ResetTrigger(string name) { bools[name] = false; }

        public float GetLayerWeight(int layerIndex) { return layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f); }
        public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { CrossFade(stateName, normalizedTransitionDuration, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTime)
        {
            float start = float.IsInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            // The state switches at once and normalizedTransitionDuration is ignored, while Unity
            // blends into the new state over that time.
            states[layer < 0 ? 0 : layer] = new State { name = stateName, startTime = Time.time, startNormalized = start };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out State state))
                states[layerIndex] = state = new State { name = "Default", startTime = Time.time };
            string layerName = layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
            return new AnimatorStateInfo
            {
                m_Name = StringToHash(state.name),
                m_Path = StringToHash(layerName + "." + state.name),
                m_Length = StateLength,
                m_NormalizedTime = state.startNormalized + (Time.time - state.startTime) * m_Speed / StateLength
            };
        }

        /// <summary>
        /// Always the default state info, as no transition is ever in progress here; Unity returns
        /// the target state while a transition runs.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }

        // CRC32 of the UTF-8 bytes, as Unity's hash of animator names.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)~crc;
        }

        static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }
    }
}
