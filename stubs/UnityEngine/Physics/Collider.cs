// Stand-in for Unity's Collider, BoxCollider, SphereCollider, CapsuleCollider, CharacterController and MeshCollider
// (UnityEngine): shapes in the transform's space with world bounds and exact ray tests (mesh colliders use the mesh bounds).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // Entry distance along the (normalized) ray and the world normal there; a ray starting inside misses, as in Unity.
        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return m_Enabled && gameObject.activeInHierarchy && RaycastShape(ray, maxDistance, out hitInfo);
        }

        internal bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            if (ray.direction.sqrMagnitude < 1e-12f || !Intersect(ray, out float d, out Vector3 n) || d > maxDistance)
                return false;
            hitInfo = new RaycastHit { collider = this, distance = d, point = ray.GetPoint(d), normal = n };
            return true;
        }

        // --- shape helpers shared by the subclasses ---

        internal static Bounds BoxBounds(Matrix4x4 localToWorld, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            var b = new Bounds(localToWorld.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(localToWorld.MultiplyPoint3x4(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
            return b;
        }

        internal static bool IntersectBox(Matrix4x4 localToWorld, Vector3 center, Vector3 size, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 inv = localToWorld.inverse;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
            if (d.sqrMagnitude < 1e-20f)
                return false;
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float lo = center[i] - Math.Abs(size[i]) * 0.5f, hi = center[i] + Math.Abs(size[i]) * 0.5f;
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo || o[i] > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                float tMin = Math.Min(t1, t2);
                if (tMin > tNear)
                {
                    tNear = tMin;
                    axis = i;
                }
                tFar = Math.Min(tFar, Math.Max(t1, t2));
                if (tNear > tFar)
                    return false;
            }
            if (axis < 0 || tNear < 0f)
                return false;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            distance = tNear;
            normal = inv.transpose.MultiplyVector(n).normalized;
            return true;
        }

        internal static bool IntersectSphere(Vector3 c, float r, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 d = ray.direction, oc = ray.origin - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc < 0f || r <= 0f)
                return false;
            float disc = b * b - cc;
            if (disc < 0f)
                return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f)
                return false;
            distance = t;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }

        // A capsule as a segment p0-p1 swept by radius r (world space), from Unity-style data in the transform's space.
        internal static void CapsuleSegment(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 p0, out Vector3 p1, out float r)
        {
            Vector3 s = t.lossyScale;
            int a = direction < 0 || direction > 2 ? 1 : direction;
            float sa = Math.Abs(s[a]), sb = Math.Abs(s[(a + 1) % 3]), sc = Math.Abs(s[(a + 2) % 3]);
            r = Math.Abs(radius) * Math.Max(sb, sc);
            float half = Math.Max(Math.Abs(height) * sa * 0.5f - r, 0f);
            Vector3 axis = Vector3.zero;
            axis[a] = 1f;
            Vector3 c = t.TransformPoint(center), dir = t.rotation * axis;
            p0 = c - dir * half;
            p1 = c + dir * half;
        }

        internal static Bounds CapsuleBounds(Vector3 p0, Vector3 p1, float r)
        {
            var b = new Bounds(p0, Vector3.one * (2f * r));
            b.Encapsulate(new Bounds(p1, Vector3.one * (2f * r)));
            return b;
        }

        internal static bool IntersectCapsule(Vector3 p0, Vector3 p1, float r, Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (r <= 0f)
                return false;
            Vector3 o = ray.origin, d = ray.direction, ba = p1 - p0;
            float len = ba.magnitude;
            Vector3 u = len > 1e-6f ? ba / len : Vector3.up;
            Vector3 oc = o - p0;
            float h0 = Mathf.Clamp(Vector3.Dot(oc, u), 0f, len);
            if ((oc - u * h0).sqrMagnitude < r * r)
                return false;
            bool hit = false;
            float best = float.PositiveInfinity;
            if (len > 1e-6f)
            {
                Vector3 dp = d - u * Vector3.Dot(d, u), op = oc - u * Vector3.Dot(oc, u);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(op, dp), qc = Vector3.Dot(op, op) - r * r;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / qa;
                    float h = Vector3.Dot(oc + d * t, u);
                    if (t >= 0f && h >= 0f && h <= len)
                    {
                        hit = true;
                        best = t;
                        normal = (oc + d * t - u * h).normalized;
                    }
                }
            }
            foreach (Vector3 c in new[] { p0, p1 })
            {
                if (IntersectSphere(c, r, ray, out float t, out Vector3 n) && t < best)
                {
                    hit = true;
                    best = t;
                    normal = n;
                }
            }
            distance = hit ? best : 0f;
            return hit;
        }
    }

    public sealed class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds WorldBounds() { return BoxBounds(transform.localToWorldMatrix, m_Center, m_Size); }
        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            return IntersectBox(transform.localToWorldMatrix, m_Center, m_Size, ray, out distance, out normal);
        }
    }

    public sealed class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        void World(out Vector3 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(m_Center);
            r = Math.Abs(m_Radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override Bounds WorldBounds()
        {
            World(out Vector3 c, out float r);
            return new Bounds(c, Vector3.one * (2f * r));
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out float r);
            return IntersectSphere(c, r, ray, out distance, out normal);
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Bounds WorldBounds()
        {
            CapsuleSegment(transform, m_Center, m_Radius, m_Height, m_Direction, out Vector3 p0, out Vector3 p1, out float r);
            return CapsuleBounds(p0, p1, r);
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            CapsuleSegment(transform, m_Center, m_Radius, m_Height, m_Direction, out Vector3 p0, out Vector3 p1, out float r);
            return IntersectCapsule(p0, p1, r, ray, out distance, out normal);
        }
    }

    /// <summary>
    /// Only the capsule shape is kept here, while Unity's CharacterController also has Move,
    /// SimpleMove, isGrounded and slope and step settings.
    /// </summary>
    public class CharacterController : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        internal override Bounds WorldBounds()
        {
            CapsuleSegment(transform, m_Center, m_Radius, m_Height, 1, out Vector3 p0, out Vector3 p1, out float r);
            return CapsuleBounds(p0, p1, r);
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            CapsuleSegment(transform, m_Center, m_Radius, m_Height, 1, out Vector3 p0, out Vector3 p1, out float r);
            return IntersectCapsule(p0, p1, r, ray, out distance, out normal);
        }
    }

    public sealed class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // The local box: the collider's mesh, else the MeshFilter's or skinned renderer's mesh, else a unit box.
        Bounds LocalBox()
        {
            Mesh mesh = m_Mesh;
            if (mesh == null)
                mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh == null)
                mesh = GetComponent<SkinnedMeshRenderer>()?.sharedMesh;
            // With no mesh found, this stub falls back to a unit box that still overlaps and takes
            // ray hits, while in Unity a mesh collider without a mesh has no shape.
            return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }

        internal override Bounds WorldBounds()
        {
            Bounds local = LocalBox();
            return BoxBounds(transform.localToWorldMatrix, local.center, local.size);
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Bounds local = LocalBox();
            return IntersectBox(transform.localToWorldMatrix, local.center, local.size, ray, out distance, out normal);
        }
    }
}
