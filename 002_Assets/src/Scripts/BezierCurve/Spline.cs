/*
 * Evaluates a Catmull-Rom spline through an array of control points, addressed by a travel value
 * s. The integer part of s picks the segment and the fraction is the position within it. Every
 * evaluator first passes s through WrapS, then gathers four neighbouring points: it wraps the
 * indices on a looping path, or places phantom points past the ends of an open one. Position,
 * velocity, acceleration and rotation share that scheme, and the closest-point search and gizmo
 * drawing sample GetPosition. InitializePath uses GetPosition to sum an approximate length, and
 * the Path setter re-runs it after storing the new array reference.
 */
using System;
using UnityEngine;

public class Spline {

    #region Ivars
    /// <summary>
    /// Control points; the curve passes exactly through each one, at the integer values of s.
    /// </summary>
    private Vector3[] path;
    /// <summary>
    /// Per-point orientations read only by GetRotation, which indexes them in step with path, so
    /// they need one entry per point; the array-taking constructor enforces equal lengths.
    /// </summary>
    private Quaternion[] rotations;
    /// <summary>
    /// When true, GetRotation interpolates each control point's own up direction instead of using
    /// world up.
    /// </summary>
    private bool advancedRotations;
    /// <summary>
    /// InitializePath measures the curve only while this is true; it starts false, so the
    /// constructors leave TotalLength at 0 unless this is set and InitializePath runs again.
    /// </summary>
    private bool calculateLength = false;
    private float totalLength; //total length of the path
    /// <summary>
    /// When true, the last point joins back to the first and s wraps around; otherwise s is clamped
    /// to the end points.
    /// </summary>
    private bool loopable = true; //whether it is a looping spline or not
    #endregion

    #region Constructors
    public Spline(Vector3[] path, bool loopable) {
        this.path = path;
        this.loopable = loopable; //set first, as it affects calculation
        this.InitializePath();
    }

    public Spline(Vector3[] path, Quaternion[] rotations, bool loopable) {
        if (path.Length != rotations.Length) {
            throw new ArgumentException("There are not as many rotations as there are positions in the path.", "rotations");
        }
        this.path = path;
        this.rotations = rotations;
        this.loopable = loopable; //set first, as it affects calculation
        this.InitializePath();
    }

    /// <summary>
    /// Takes the local or world position of each transform and, when useRotations is set, its
    /// rotation; a null entry becomes the origin with identity rotation, so the indices stay
    /// aligned with the array.
    /// </summary>
    public Spline(Transform[] transforms, bool useLocal, bool useRotations, bool loopable) {
        path = new Vector3[transforms.Length];
        if (useRotations) {
            rotations = new Quaternion[transforms.Length];
        }
        //get the position of the transforms to construct the track
        if (useLocal) {
            for (int i = 0; i < transforms.Length; i++) {
                if (transforms[i] != null) {
                    path[i] = transforms[i].localPosition;
                    if (useRotations) {
                        rotations[i] = transforms[i].localRotation;
                    }
                } else {
                    path[i] = Vector3.zero;
                    if (useRotations) {
                        rotations[i] = Quaternion.identity;
                    }
                }
            }
        } else {
            for (int i = 0; i < transforms.Length; i++) {
                if (transforms[i] != null) {
                    path[i] = transforms[i].position;
                    if (useRotations) {
                        rotations[i] = transforms[i].rotation;
                    }
                } else {
                    path[i] = Vector3.zero;
                    if (useRotations) {
                        rotations[i] = Quaternion.identity;
                    }
                }
            }
        }
        this.InitializePath();
        this.loopable = loopable;
    }
    #endregion

    #region Properties

    public Vector3[] Path {
        get {
            return path;
        }
        set {
            this.path = value;
            this.InitializePath();
        }
    }

    public Quaternion[] Rotations {
        get {
            return rotations;
        }
        set {
            this.rotations = value;
        }
    }

    /// <summary>
    /// Number of segments: a looping 4-point path has 4 (the fourth closes back to point 0), while
    /// an open one has 3.
    /// </summary>
    public int PathLength {
        get {
            return loopable ? path.Length : path.Length - 1;
        }
    }

    public float TotalLength {
        get {
            return totalLength;
        }
    }

    public bool AdvancedRotations {
        get {
            return advancedRotations;
        }
        set {
            advancedRotations = value;
        }
    }

    public bool CalculateLength {
        get {
            return calculateLength;
        }
        set {
            calculateLength = value;
        }
    }

    public Vector3 StartPos {
        get {
            return path != null && path.Length > 0 ? path[0] : Vector3.zero;
        }
    }

    public Vector3 EndPos {
        get {
            return path != null && path.Length > 0 ? path[path.Length - 1] : Vector3.zero;
        }
    }
    #endregion

    #region Internal Methods
    //calculates the approximate length of the entire spline
    public void InitializePath() {
        if (path == null) return;

        if (path.Length == 0) {
            return;
        }

        // Walks s from 0 toward path.Length in steps of 0.05, about 20 chords per unit of s, and
        // sums the straight distance between consecutive samples. On an open path GetPosition
        // clamps s to path.Length - 1, so the final unit adds nothing. With 4 points, an open path
        // is measured over s 0 to 3, and a looping one also includes the closing segment from 3 to
        // 4.
        if (calculateLength) {
            float length = 0.0f;
            float[] lengths = new float[path.Length]; //doesnt appears to be used but maybe in future
            for (float s = 0; s < path.Length; s += 0.05f) {
                float x = s;
                float y = s + 0.05f;
                x = Mathf.Clamp(x, 0, path.Length);
                y = Mathf.Clamp(y, 0, path.Length);
                Vector3 x2 = GetPosition(x);
                Vector3 y2 = GetPosition(y);
                float dist = Vector3.Distance(x2, y2);
                length += dist;
                int index = Mathf.FloorToInt(x);
                lengths[index] += dist;
            }
            totalLength = length;
        } else {
            totalLength = 0;
        }
    }
    #endregion

    #region Public Interpolation Methods
    //wraps s into the path
    public float WrapS(float s) {            //s is the travel value
        // Looping: shift s by whole path lengths into [0, Length), so with 4 points s = -0.5
        // becomes 3.5 and s = 9 becomes 1. Open: clamp to [0, Length - 1], so s = 9 becomes 3,
        // which evaluates to exactly the last point.
        if (loopable) {
            while (s < 0) {
                s += path.Length;
            }
            while (s >= path.Length) {
                s -= path.Length;
            }
        } else {
            s = Mathf.Clamp(s, 0, path.Length - 1);
        }
        return s;
    }

    public Vector3 GetPosition(float s) {
        Vector3 result;
        GetPosition(s, out result);
        return result;
    }

    public void GetPosition(float s, out Vector3 result) {
        // With fewer than two points there is no segment, so the result falls through to the
        // origin.
        if (path.Length > 1) {
            s = WrapS(s);
            //the function is evaluated from p1 to p2 where the t param is between p1 and p2
            int p1 = Mathf.FloorToInt(s); //start travel index
            // t runs from 0 to 1 across the segment; the Catmull-Rom polynomial below gives
            // exactly _p1 at t = 0 and _p2 at t = 1, with tangent 0.5 * (next - previous) at each
            // point.
            float t = s - p1; //travel distance from p1
            int p0 = (p1 - 1); //strat index - 1
            int p2 = p1 + 1; //end travel index
            int p3 = p1 + 2; //end travel index + 1

            //these are the 4 control points of the catmull-rom curve
            Vector3 _p0, _p1 = path[p1], _p2, _p3;

            // Example for a looping 4-point path and s = 3.5: p1 = 3, t = 0.5, p0 = 2, p2 = 4
            // wraps to 0, and p3 = 5 wraps to 1, so this is the closing segment from point 3 to
            // point 0.
            if (loopable) {

                if (p0 < 0) { //P0 should be wrapped into the range 0, path.length
                    p0 += path.Length;
                }
                //P2 should not be clamped but must be shifted into range
                //since it will still be evaluated on a looping path
                if (p2 >= path.Length) {
                    p2 -= path.Length;
                }
                //point 3 is not necissary if the path is looping and it is in the last segment
                //  then it will evaulate to the same as p2
                if (p3 >= path.Length) {
                    p3 -= path.Length;
                }
                _p0 = path[p0];
                _p2 = path[p2];
                _p3 = (p3 < path.Length ? path[p3] : path[p2]);
            } else {
                //not looping
                if (p0 >= 0) {
                    _p0 = path[p0];
                } else if (path.Length > 1) {   //extrapolate from P1 and P2
                    // Before the first segment there is no previous point, so a phantom is placed
                    // 1% of the first chord behind point 0; the tangent at point 0 then works out
                    // to 0.505 times the first chord.
                    _p0 = path[0] + (path[0] - path[1]) * 0.01f;
                } else {                        //only one point (set p0 to p1)
                    _p0 = _p1;
                }
                if (p2 < path.Length) {
                    _p2 = path[p2];
                } else { //p1 becomes -Np1p2 + Np1_last_point
                    // Past the last point a phantom is placed just beyond it, along the incoming
                    // direction; _p3 repeats this from _p2, so even at the clamped end there are
                    // still four points.
                    _p2 = _p1 + (_p1 - _p0) * 0.01f; //extrapolate from P1 and P0
                }
                if (p3 < path.Length) {
                    _p3 = path[p3];
                } else {
                    _p3 = _p2 + (_p2 - _p1) * 0.01f;//extrapolate from P1 and P0
                }
            }

            //set result to the position
            result = 0.5f * ((2.0f * _p1) +
                            (-_p0 + _p2) * t +
                            (2.0f * _p0 - 5.0f * _p1 + 4 * _p2 - _p3) * t * t +
                            (-_p0 + 3.0f * _p1 - 3.0f * _p2 + _p3) * t * t * t);
        } else {
            result = Vector3.zero;
        }
    }

    //returns the velocity at position s on the spline
    public Vector3 GetVelocity(float s) {
        Vector3 result;
        GetVelocity(s, out result);
        return result;
    }

    public void GetVelocity(float s, out Vector3 result) {
        // Selects the same segment and points as GetPosition and returns the derivative with
        // respect to t. Since one segment spans one unit of s, this is the change per unit of s,
        // not per unit of distance.
        if (path.Length <= 1) { result = Vector3.zero; return; }
        s = WrapS(s);
        int p1 = Mathf.FloorToInt(s), 
            p0 = p1 - 1, 
            p2 = p1 + 1, 
            p3 = p1 + 2;
        float t = s - p1;

        Vector3 _p0, _p1 = path[p1], _p2, _p3;

        if (loopable) {
            if (p0 < 0) {
                p0 += path.Length;
            }
            if (p2 >= path.Length) {
                p2 -= path.Length;
            }
            if (p3 >= path.Length) {
                p3 -= path.Length;
            }
            _p0 = path[p0];
            _p2 = path[p2];
            _p3 = path[p3];
        } else {
            if (p0 >= 0) {
                _p0 = path[p0];
            } else {
                // The phantom end point here mirrors the whole first chord, whereas GetPosition
                // and GetRotation place it at 1% of the chord.
                _p0 = path[0] + (path[0] - path[1]);
            }
            if (p2 < path.Length) {
                _p2 = path[p2];
            } else {
                _p2 = _p1 + (_p1 - _p0);
            }
            if (p3 < path.Length) {
                _p3 = path[p3];
            } else {
                _p3 = _p2 + (_p2 - _p1);
            }
        }

        // Derivative of the position polynomial: the constant term is the tangent 0.5 * (p2 - p0),
        // and 1.5 is 3 times the 0.5 factor on the cubic term.
        result = 0.5f * (-_p0 + _p2) +
            t * (2.0f * _p0 - 5.0f * _p1 + 4 * _p2 - _p3) +
            1.5f * t * t * (-_p0 + 3.0f * _p1 - 3.0f * _p2 + _p3);
    }

    //returns the acceleration at position s on the spline
    public Vector3 GetAcceleration(float s) {
        Vector3 result;
        GetAcceleration(s, out result);
        return result;
    }

    public void GetAcceleration(float s, out Vector3 result) {
        if (path.Length <= 1) { result = Vector3.zero; return; }
        s = WrapS(s);
        int p1 = Mathf.FloorToInt(s), 
            p0 = p1 - 1, 
            p2 = p1 + 1, 
            p3 = p1 + 2;
        float t = s - p1;

        Vector3 _p0, _p1 = path[p1], _p2, _p3;

        if (loopable) {
			
            if (p0 < 0) {
                p0 += path.Length;
            }
            if (p2 >= path.Length) {
                p2 -= path.Length;
            }
            if (p3 >= path.Length) {
                p3 -= path.Length;
            }
            _p0 = path[p0];
            _p2 = path[p2];
            _p3 = path[p3];
        } else {
			
            if (p0 >= 0) {
                _p0 = path[p0];
            } else {
                _p0 = path[0] + (path[0] - path[1]);
            }
            if (p2 < path.Length) {
                _p2 = path[p2];
            } else {
                _p2 = _p1 + (_p1 - _p0);
            }
            if (p3 < path.Length) {
                _p3 = path[p3];
            } else {
                _p3 = _p2 + (_p2 - _p1);
            }
        }

        // Second derivative with respect to t. It is linear in t and can jump at segment
        // boundaries, because the Catmull-Rom curve only keeps its tangent continuous there.
        result = 2.0f * _p0 - 5.0f * _p1 + 4 * _p2 - _p3 +
            3.0f * t * (-_p0 + 3.0f * _p1 - 3.0f * _p2 + _p3);
    }
    #endregion
    #region Rotation interpolation
    public Quaternion GetRotation(float s) {
        Quaternion result;
        GetRotation(s, out result);
        return result;
    }

    public void GetRotation(float s, out Quaternion result) {
        // Needs rotations set with one entry per path point; with fewer than two points it returns
        // identity.
        if (path.Length <= 1) { result = Quaternion.identity; return; }
        s = WrapS(s);
        int p1 = Mathf.FloorToInt(s), 
            p0 = p1 - 1, 
            p2 = p1 + 1, 
            p3 = p1 + 2;
        float t = s - p1;

        Vector3 _p0, _p1 = path[p1], _p2, _p3;
        Quaternion q0, q1 = rotations[p1], q2, q3;
        if (loopable) {
			
            if (p0 < 0) {
                p0 += rotations.Length;
            }
            if (p2 >= rotations.Length) {
                p2 -= rotations.Length;
            }
            if (p3 >= rotations.Length) {
                p3 -= rotations.Length;
            }
            _p0 = path[p0];
            _p2 = path[p2];
            _p3 = path[p3];
            q0 = rotations[p0];
            q2 = rotations[p2];
            q3 = rotations[p3];
        } else {
			
            // On an open path, a missing neighbour's rotation repeats the first or last rotation,
            // while positions use the same 1% phantoms as GetPosition.
            if (p0 >= 0) {
                _p0 = path[p0];
                q0 = rotations[p0];
            } else {
                _p0 = path[0] + (path[0] - path[1]) * 0.01f;
                q0 = rotations[0];
            }
            if (p2 < rotations.Length) {
                _p2 = path[p2];
                q2 = rotations[p2];
            } else {
                _p2 = _p1 + (_p1 - _p0) * 0.01f;
                q2 = rotations[rotations.Length - 1];
            }
            if (p3 < rotations.Length) {
                _p3 = path[p3];
                q3 = rotations[p3];
            } else {
                _p3 = _p2 + (_p2 - _p1) * 0.01f;
                q3 = rotations[rotations.Length - 1];
            }
        }
        // This is the curve position at s, the same polynomial as GetPosition, not a surface
        // normal.
        Vector3 normal = 0.5f * (2.0f * _p1 +
                                (-_p0 + _p2) * t +
                                (2.0f * _p0 - 5.0f * _p1 + 4 * _p2 - _p3) * t * t +
                                (-_p0 + 3.0f * _p1 - 3.0f * _p2 + _p3) * t * t * t);

        Vector3 upVector = Vector3.up;
        // Advanced mode builds a second curve through points 20 units along each control
        // rotation's up and uses the direction from the main curve to it as the up vector;
        // otherwise world up is used.
        if (advancedRotations) {
            Vector3 p0sup = _p0 + (q0 * Vector3.up * 20f);
            Vector3 p1sup = _p1 + (q1 * Vector3.up * 20f);
            Vector3 p2sup = _p2 + (q2 * Vector3.up * 20f);
            Vector3 p3sup = _p3 + (q3 * Vector3.up * 20f);
            Vector3 sup = 0.5f * (2.0f * p1sup +
                                 (-p0sup + p2sup) * t +
                                 (2.0f * p0sup - 5.0f * p1sup + 4 * p2sup - p3sup) * t * t +
                                 (-p0sup + 3.0f * p1sup - 3.0f * p2sup + p3sup) * t * t * t);
            upVector = (sup - normal).normalized;
        }

        // A third curve runs through points 20 units along each rotation's forward, and the
        // direction from the main curve to that curve becomes the facing, so the facing turns
        // smoothly along the spline.
        _p0 = _p0 + (q0 * Vector3.forward * 20f);
        _p1 = _p1 + (q1 * Vector3.forward * 20f);
        _p2 = _p2 + (q2 * Vector3.forward * 20f);
        _p3 = _p3 + (q3 * Vector3.forward * 20f);

        Vector3 position =  0.5f * (2.0f * _p1 +
                                    (-_p0 + _p2) * t +
                                    (2.0f * _p0 - 5.0f * _p1 + 4 * _p2 - _p3) * t * t +
                                    (-_p0 + 3.0f * _p1 - 3.0f * _p2 + _p3) * t * t * t);
        Vector3 delta = position - normal;
        // LookRotation points forward along delta and keeps up as close to upVector as it can.
        result = Quaternion.LookRotation(delta, upVector);
    }
    #endregion

    #region Helpful Methods (segment optimization)
    public void 
    GetClosest(Vector3 point, out float resultS, out Vector3 resultPoint, bool searchLast = true) {
        GetClosest(point, 5, out resultS, out resultPoint, searchLast);
    }

    /// <summary>
    /// Samples the curve instead of projecting exactly: each segment is tested at subdivides evenly
    /// spaced values of s, and the sample with the smallest squared distance wins, the first one on
    /// ties. With 3 segments and 5 subdivisions it tests s = 0, 0.2, ... 2.8, plus 3.0 when
    /// searchLast is set. With no segments it returns s = 0 and the origin.
    /// </summary>
    public void 
    GetClosest(Vector3 point, int subdivides, 
               out float resultS, out Vector3 resultPoint, bool searchLast = true) {
        float sqrDistanceFound = float.MaxValue;
        resultS = 0;
        resultPoint = Vector3.zero;

        int pathCount = PathLength;
        float div = subdivides;

        //search segments first
        for (int i = 0; i < pathCount; i++) {
            float baseS = i;
            if (searchLast && i == pathCount - 1) {
                // subdivides grows but div does not, so the extra step lands at baseS + 1, the end
                // of the last segment.
                subdivides++; //we do this if we want to search to the end of the path
            }
            //search within a segment for a better option
            for (int subdiv = 0; subdiv < subdivides; subdiv++) {
                float subdivS = subdiv / div;
                float fullS = baseS + subdivS;

                Vector3 position = GetPosition(fullS);
                float sqrDist = (position - point).sqrMagnitude;
                if (sqrDist < sqrDistanceFound) {
                    sqrDistanceFound = sqrDist;
                    resultS = fullS;
                    resultPoint = position;
                }
            }
        }
    }

    public float 
    GetClosestS(Vector3 point, bool searchLast = true) {
        return GetClosestS(point, 5, searchLast);
    }

    public float 
    GetClosestS(Vector3 point, int subdivides, bool searchLast = true) {
        float result;
        Vector3 position;
        GetClosest(point, subdivides, out result, out position, searchLast);
        return result;
    }

    public Vector3 
    GetClosestPoint(Vector3 point, bool searchLast = true) {
        return GetClosestPoint(point, 5, searchLast);
    }

    public Vector3 
    GetClosestPoint(Vector3 point, int subdivides, bool searchLast = true) {
        float result;
        Vector3 position;
        GetClosest(point, subdivides, out result, out position, searchLast);
        return position;
    }
    #endregion

    #region Draw Methods
    /// <summary>
    /// Draws a 0.2-radius sphere on each control point, then a polyline of iterations chords per
    /// unit of s from point 0 up to s = path.Length. On a looping path that last unit closes the
    /// loop; on an open one it is clamped onto the final point.
    /// </summary>
    public void DrawGizmos(int iterations = 20) {
        foreach (Vector3 point in path) {
            Gizmos.DrawSphere(point, 0.2f);
        }

        float s = 0;
        Vector3 prev = path[0];

        float div = 1f / iterations;

        for (int i = 0; i < path.Length; i++) {
            for (int j = 0; j < iterations; j++) {
                s += div;

                Vector3 position = GetPosition(s);

                Gizmos.DrawLine(prev, position);

                prev = position;
            }
        }
    }
    #endregion
}
