// Stand-in for Unity's AnimationCurve (UnityEngine), written for this project's scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys stay sorted by time, each placed after any key at an equal or earlier time, and
    /// Evaluate blends the two keys around a time by cubic Hermite, with their tangents scaled by
    /// the time gap.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get
            {
                return m_Keys.ToArray();
            }
            set
            {
                m_Keys = new List<Keyframe>();
                if (value != null)
                {
                    foreach (Keyframe key in value)
                    {
                        Insert(key);
                    }
                }
            }
        }

        public int length => m_Keys.Count;

        // Adds the key in time order; returns its index, or -1 if a key already sits at that time.
        public int AddKey(Keyframe key)
        {
            foreach (Keyframe k in m_Keys)
            {
                if (k.time == key.time)
                {
                    return -1;
                }
            }
            return Insert(key);
        }

        private int Insert(Keyframe key)
        {
            int index = m_Keys.Count;
            while (index > 0 && m_Keys[index - 1].time > key.time)
            {
                index--;
            }
            m_Keys.Insert(index, key);
            return index;
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            // There are no wrap modes here: times outside the keys give the end values, unlike
            // Unity, whose curves can also loop or ping-pong.
            if (count == 1 || time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[count - 1].time)
            {
                return m_Keys[count - 1].value;
            }
            int i = 1;
            while (m_Keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (t3 - t2) * m1 + (-2f * t3 + 3f * t2) * k1.value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
    }
}
