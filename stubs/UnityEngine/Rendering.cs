// Stand-in for Unity's rendering types (UnityEngine): plain, nothing is drawn. Renderers, materials
// (named properties and keywords kept; renderer.material returns the renderer's own copy), meshes,
// textures, sprites, fonts and text meshes keep their data.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Shader : Object
    {
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color color = Color.white;

        public Texture2D() { }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>
        /// Every u and v gives the same single stored colour in this stub, unlike Unity, which
        /// samples the texture's pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) { return color; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
        }

        public Material(Shader shader) { this.shader = shader; }
        internal Material() { }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public string[] shaderKeywords { get { return keywords.ToArray(); } }

        internal override Object CloneAsset() { return new Material(this); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var p in mat.properties)
                properties[p.Key] = p.Value;
            keywords.Clear();
            keywords.UnionWith(mat.keywords);
        }

        public bool HasProperty(string propertyName) { return properties.ContainsKey(propertyName); }
        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public Color GetColor(string propertyName) { return properties.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white; }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public float GetFloat(string propertyName) { return properties.TryGetValue(propertyName, out object v) && v is float f ? f : 0f; }
        public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
        public Vector4 GetVector(string propertyName) { return properties.TryGetValue(propertyName, out object v) && v is Vector4 f ? f : default(Vector4); }
        public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return properties.TryGetValue(propertyName, out object v) ? v as Texture : null; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        public void Lerp(Material start, Material end, float t)
        {
            foreach (string key in start.properties.Keys.Intersect(end.properties.Keys).ToArray())
            {
                object a = start.properties[key], b = end.properties[key];
                if (a is float fa && b is float fb)
                    properties[key] = Mathf.Lerp(fa, fb, t);
                else if (a is Color ca && b is Color cb)
                    properties[key] = Color.Lerp(ca, cb, t);
            }
        }
    }

    public sealed class Mesh : Object
    {
        readonly List<int[]> indices = new List<int[]>();

        /// <summary>
        /// The same array is handed out and stored, unlike Unity, where the vertices getter returns
        /// a copy that must be assigned back.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get { return indices.Count; }
            set
            {
                while (indices.Count < value)
                    indices.Add(new int[0]);
                if (indices.Count > value)
                    indices.RemoveRange(value, indices.Count - value);
            }
        }

        /// <summary>
        /// The topology argument is ignored, and a submesh index past the end grows the list,
        /// unlike Unity, which reports an out-of-bounds submesh instead of adding one.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= subMeshCount)
                subMeshCount = submesh + 1;
            this.indices[submesh] = indices;
        }

        public int[] GetIndices(int submesh) { return indices[submesh]; }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices)
                b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>
        /// Every normal is set to Vector3.back whatever the triangles, unlike Unity, which computes
        /// normals from the mesh's faces.
        /// </summary>
        public void RecalculateNormals() { normals = vertices.Select(v => Vector3.back).ToArray(); }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
        /// <summary>
        /// mesh returns the shared mesh itself in this stub, unlike Unity, which makes and keeps an
        /// instance copy for this filter on first access.
        /// </summary>
        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] string m_SortingLayerName = "Default";
        [SerializeField] int m_SortingOrder;
        bool ownMaterials;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        /// <summary>
        /// Visible here just means enabled and active in the hierarchy, unlike Unity, where
        /// isVisible means some camera is rendering the renderer.
        /// </summary>
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
        public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
        public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); ownMaterials = false; } }
        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterials = m_Materials.Length > 1 ? new[] { value }.Concat(m_Materials.Skip(1)).ToArray() : new[] { value }; }
        }

        public Material[] materials
        {
            get
            {
                if (!ownMaterials)
                {
                    m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    ownMaterials = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        public Material material
        {
            get { Material[] all = materials; return all.Length > 0 ? all[0] : null; }
            set { sharedMaterial = value; }
        }

        public virtual Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f;

        public float time { get { return m_Time; } set { m_Time = value; } }
    }

    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value; } }
    }
}
