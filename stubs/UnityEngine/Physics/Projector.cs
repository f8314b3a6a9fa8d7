// Stand-in for Unity's Projector (UnityEngine): plain projection settings, nothing is drawn.
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
        [SerializeField] float m_NearClipPlane = 0.1f;
        [SerializeField] float m_FarClipPlane = 100f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 2f;
        [SerializeField] int m_IgnoreLayers;
        [SerializeField] Material m_Material;

        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public int ignoreLayers { get { return m_IgnoreLayers; } set { m_IgnoreLayers = value; } }
        public Material material { get { return m_Material; } set { m_Material = value; } }
    }
}
