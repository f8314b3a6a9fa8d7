// Stand-in for Unity's RaycastHit (UnityEngine): the result of a physics ray query.
namespace UnityEngine
{
    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point, m_Normal;
        float m_Distance;

        public RaycastHit() { }

        public Collider collider { get { return m_Collider; } internal set { m_Collider = value; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        /// <summary>
        /// textureCoord is always zero in this stub, unlike Unity, which gives the UV at the hit on
        /// a mesh collider.
        /// </summary>
        public Vector2 textureCoord { get { return Vector2.zero; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }
}
