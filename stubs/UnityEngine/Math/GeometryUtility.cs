// Stand-in for Unity's GeometryUtility (UnityEngine), written for this project's scripts.
using System;

namespace UnityEngine
{
    public static class GeometryUtility
    {
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
        }

        // Gribb/Hartmann extraction: left, right, bottom, top, near, far, normals pointing into the frustum.
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            Matrix4x4 m = worldToProjectionMatrix;
            Plane[] planes = new Plane[6];
            for (int i = 0; i < 6; i++)
            {
                int row = i / 2;
                float sign = i % 2 == 0 ? 1f : -1f;
                float a = m[3, 0] + sign * m[row, 0];
                float b = m[3, 1] + sign * m[row, 1];
                float c = m[3, 2] + sign * m[row, 2];
                float d = m[3, 3] + sign * m[row, 3];
                float len = (float)Math.Sqrt(a * a + b * b + c * c);
                Plane p = new Plane();
                p.normal = new Vector3(a / len, b / len, c / len);
                p.distance = d / len;
                planes[i] = p;
            }
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 center = bounds.center, extents = bounds.extents;
            for (int i = 0; i < planes.Length; i++)
            {
                Vector3 n = planes[i].normal;
                float radius = extents.x * Math.Abs(n.x) + extents.y * Math.Abs(n.y) + extents.z * Math.Abs(n.z);
                if (Vector3.Dot(n, center) + planes[i].distance + radius < 0f)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
