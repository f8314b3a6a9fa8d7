/*
 * Geometry helpers for segment intersection on the XZ plane and for taking a rotation from a
 * matrix.
 */
using UnityEngine;

public static class MathUtils
{
    // Intersection of the segments p1-p2 and p3-p4 on the XZ plane; the result holds x and z.
    public static bool LineIntersection(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, out Vector2 intersection)
    {
        intersection = Vector2.zero;

        float ax = p2.x - p1.x;
        float az = p2.z - p1.z;
        float bx = p4.x - p3.x;
        float bz = p4.z - p3.z;

        float denominator = ax * bz - az * bx;
        // A zero cross product means parallel or collinear segments, which report no intersection.
        if (denominator == 0f)
            return false;

        float cx = p3.x - p1.x;
        float cz = p3.z - p1.z;

        float t = (cx * bz - cz * bx) / denominator;
        float u = (cx * az - cz * ax) / denominator;
        // t and u run from 0 at each segment's start to 1 at its end. Example: (0,0)-(2,0) and
        // (1,-1)-(1,1) give t 0.5 and u 0.5, so the hit is (1,0).
        if (t < 0f || t > 1f || u < 0f || u > 1f)
            return false;

        intersection = new Vector2(p1.x + ax * t, p1.z + az * t);
        return true;
    }

    public static Quaternion QuaternionFromMatrix(Matrix4x4 m)
    {
        // Uses the matrix's z axis (column 2) as forward and its y axis (column 1) as up.
        return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
    }
}
