using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

// A series of connected Curves, making up a full track for a vehicle
// To use a Track in a scene:
//    1. Add a Track Prefab to your scene. Alternatively, create an empty 
//       Game Object and add a Track Script component to it.
//    2. Under the Track GameObject, create child GameObjects in the position
//       you want each node of the track to be.
//    3. For any child GameObjects with a name that is a valid non-negative 
//       integer, they will be included as a node in the track's control
//       points. These control points are sorted in order of their number.
//    4. TrackCamera and TrackFollower components can now use the Track 
//       GameObject to move along the track.
[ExecuteInEditMode]
public class Track : MonoBehaviour {

    // Awake is for initialization that must be done immediately when a 
    // GameObject is instantiated or loaded
    public bool initInAwake = false;

    // If enabled, allows Y rotation for track followers along horizontal track
    public bool advancedRotations = false;

    // If enabled, solves for spline length. This is useful in case any effects 
    // require consistent spatial speeds. Disabled by default
    public bool calculateLength = false;

    #region Debug Variables
    public bool debugDraw = false;
    public bool debugDrawRotations = false, debugDrawRotationsUp = false, debugDrawRotationsRight = false;
    #endregion

    #region Private Members
    protected Spline spline;
    #endregion

    #region Public Accessors
    // Is the Track initialized?
    public bool isInitialized {
        get { return spline != null; }
    }

    // The number of control points in the track
    public int splinePathLength {
        get { return spline != null ? spline.PathLength : 0; }
    }

    // The length of the track. If useLocals is disabled, this is in world space, otherwise its in local space
    public float trackLength {
        get { return (spline != null) ? spline.TotalLength : 0; }
    }
    #endregion

    #region Editor Public Properties
    // Are the control points alone the spline part of a closed path?
    public bool loopable = true;

    // Use local positions and rotations instead of world ones?
    public bool useLocals = true;

    // Path nodes used to define the track
    public Transform[] path;

    public Color debugColor = Color.magenta;

    // Does the track use this GameObject's children (in order of name) as nodes?
    public bool childrenPathNodes = true;
    #endregion

    #region World Positional settings
    private Vector3 worldStartPos = Vector3.zero;
    /// <summary>
    /// Start position in world coordinates
    /// </summary>
    public Vector3 startPos
    {
        get { return worldStartPos; }
    }

    private Vector3 worldEndPos = Vector3.zero;
    /// <summary>
    /// End position in world coordinates
    /// </summary>
    public Vector3 endPos
    {
        get { return worldEndPos; }
    }
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Only one of Awake and Start builds the spline, chosen by initInAwake. Until then every
    /// getter that reads spline directly throws a NullReferenceException.
    /// </summary>
    protected void Awake() {
        if (initInAwake) {
            InitTrack();
        }
    }

    protected void Start() {
        if (!initInAwake) {
            InitTrack();
        }
    }
    #endregion

    /// <summary>
    /// Path nodes are read only here. Moving, adding or renaming children later has no effect until
    /// this runs again. Fewer than two nodes only logs a warning, and the spline is still built.
    /// </summary>
    private void InitTrack() {
        if (childrenPathNodes) {
            path = FindPath().ToArray();
        }

        if(path.Length < 2) {
            Debug.LogWarning("A track with less than 2 nodes has been found! Not allowed!", this);
        }

        spline = new Spline(path, useLocals, true, loopable);
        spline.CalculateLength = calculateLength;
        spline.AdvancedRotations = advancedRotations;

        // Start and end are cached in world space at init. Moving the Track afterwards does not
        // update startPos or endPos.
        if (useLocals)
        {
            worldStartPos = transform.localToWorldMatrix.MultiplyPoint3x4(spline.StartPos);
            worldEndPos = transform.localToWorldMatrix.MultiplyPoint3x4(spline.EndPos);
        }
        else
        {
            worldStartPos = spline.StartPos;
            worldEndPos = spline.EndPos;
        }
    }

    private class TransformSortEntry
    {
        public Transform transform;
        public int sortIndex;

        public TransformSortEntry(Transform transform, int sortIndex)
        {
            this.transform = transform;
            this.sortIndex = sortIndex;
        }
    }

    // This will automatically locate children of this GameObject and sort them 
    // in order of their integer name.
    public List<Transform> FindPath() {
        List<TransformSortEntry> pathEntries = new List<TransformSortEntry>();

        for (int i = transform.childCount - 1; i >= 0; i--) {
            int index;
            Transform child = transform.GetChild(i);

            // Any name Int32.TryParse accepts counts, so a sign as in "-1" or "+2" is allowed, and
            // negative numbers sort first.
            if (Int32.TryParse(child.gameObject.name, out index)) {
                pathEntries.Add(new TransformSortEntry(child, index));
            }
        }

        // List.Sort is not stable. Two children with the same number come out in no fixed order.
        pathEntries.Sort(delegate (TransformSortEntry a, TransformSortEntry b)
        {
            return a.sortIndex - b.sortIndex;
        });

        List<Transform> entryTransforms = new List<Transform>(pathEntries.Count);
        for (int i = 0; i < pathEntries.Count; i++)
        {
            entryTransforms.Add(pathEntries[i].transform);
        }

        return entryTransforms;
    }

    // Wrap an index on the spline between the beginning and the end
    public float WrapT(float t) {
        // When looping, 1.25 becomes 0.25 and -0.25 becomes 0.75, giving [0,1). Otherwise the
        // value is clamped to [0,1], and 1 stays as the end.
        if (loopable) {
            while (t < 0) t += 1;
            while (t >= 1) t -= 1;
        } else {
            if (t < 0) t = 0;
            if (t >= 1) t = 1;
        }
        return t;
    }

    // Wrap an index on the spline between the beginning and the end
    public float WrapS(float s) {
        if (spline != null) {
            return spline.WrapS(s);
        }
        return s;
    }

    // Get the world position at an S [0,1] along the path
    public Vector3 GetWorldPositionAtIndex(float s)
    {
        Vector3 localPosition;
        GetWorldPositionAtIndex(s, out localPosition);
        return localPosition;
    }

    // Get the world position at an S [0,1] along the path
    public void GetWorldPositionAtIndex(float s, out Vector3 result) {
        if (useLocals) {
            GetLocalPositionAtIndex(s, out result);
            // Positions take the full transform, including translation. Velocity and acceleration
            // below use MultiplyVector, so only rotation and scale apply to them.
            result = transform.localToWorldMatrix.MultiplyPoint3x4(result);
        }
        else {
            GetLocalPositionAtIndex(s, out result);
        }
    }

    // Get the world velocity at an S [0,1] along the path
    public Vector3 GetWorldVelocityAtIndex(float s) {
        Vector3 velocity;
        GetWorldVelocityAtIndex(s, out velocity);
        return velocity;
    }

    // Get the world velocity at an S [0,1] along the path
    public void GetWorldVelocityAtIndex(float s, out Vector3 result) {
        if (useLocals) {
            GetLocalVelocityAtIndex(s, out result);
            result = transform.localToWorldMatrix.MultiplyVector(result);
        }
        else {
            GetLocalVelocityAtIndex(s, out result);
        }
    }

    // Get the world acceleration at an S [0,1] along the path
    public Vector3 GetWorldAccelerationAtIndex(float s) {
        Vector3 acceleration;
        GetWorldAccelerationAtIndex(s, out acceleration);
        return acceleration;
    }
    
    // Get the world acceleration at an S [0,1] along the path
    public void GetWorldAccelerationAtIndex(float s, out Vector3 result) {
        if (useLocals) {
            GetLocalAccelerationAtIndex(s, out result);
            result = transform.localToWorldMatrix.MultiplyVector(result);
        }
        else {
            GetLocalAccelerationAtIndex(s, out result);
        }
    }

    // Get the rotation at a specific S [0,1] along the path
    public Quaternion GetWorldRotationAtIndex(float s) {
        Quaternion result;
        GetWorldRotationAtIndex(s, out result);
        return result;
    }

    // Get the ratation at a specific S [0,1] along the path
    public void GetWorldRotationAtIndex(float s, out Quaternion result) {
        if (useLocals) {
            // With no world rotation on the Track, the local rotation is returned directly.
            // Otherwise it is composed with localToWorldMatrix and converted back to a quaternion.
            if(transform.rotation == Quaternion.identity) {
                GetLocalRotationAtIndex(s, out result);
            }
            else {
                GetLocalRotationAtIndex(s, out result);
                var mat = Matrix4x4.TRS(Vector3.zero, result, Vector3.one);
                mat = transform.localToWorldMatrix * mat;
                result = MathUtils.QuaternionFromMatrix(mat);
            }
        } else {
            GetLocalRotationAtIndex(s, out result);
        }
    }

    /// <summary>
    /// Get the local position at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public Vector3 GetLocalPositionAtIndex(float s)
    {
        return spline.GetPosition(s);
    }

    /// <summary>
    /// Get local position at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <param name="result">Returned result</param>
    public void GetLocalPositionAtIndex(float s, out Vector3 result)
    {
        spline.GetPosition(s, out result);
    }

    /// <summary>
    /// Get local velocity at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public Vector3 GetLocalVelocityAtIndex(float s)
    {
        return spline.GetVelocity(s);
    }

    /// <summary>
    /// Get local velocity at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <param name="result">Returned result</param>
    public void GetLocalVelocityAtIndex(float s, out Vector3 result)
    {
        spline.GetVelocity(s, out result);
    }

    /// <summary>
    /// Get local acceleration at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <returns></returns>
    public Vector3 GetLocalAccelerationAtIndex(float s)
    {
        return spline.GetAcceleration(s);
    }

    /// <summary>
    /// Get local acceleration at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <param name="result">Returned result</param>
    public void GetLocalAccelerationAtIndex(float s, out Vector3 result)
    {
        spline.GetAcceleration(s, out result);
    }

    /// <summary>
    /// Get local rotation at an S(0-1) along the track path
    /// </summary>
    /// <returns></returns>
    public Quaternion GetLocalRotationAtIndex(float s)
    {
        return spline.GetRotation(s);
    }

    /// <summary>
    /// Get local rotation at an S(0-1) along the track path
    /// </summary>
    /// <param name="s"></param>
    /// <param name="result">Returned result</param>
    public void GetLocalRotationAtIndex(float s, out Quaternion result)
    {
        spline.GetRotation(s, out result);
    }

    private Vector3 GetGizmoPositionAtIndex(Spline spline, float s) {
        if(useLocals) {
            return transform.localToWorldMatrix.MultiplyPoint3x4(spline.GetPosition(s));
        } else {
            return spline.GetPosition(s);
        }
    }

    private Quaternion GetGizmoRotationAtIndex(Spline spline, float s) {
        if(useLocals) {
            if(transform.rotation == Quaternion.identity) {
                return spline.GetRotation(s);
            }
            else {
                var mat = Matrix4x4.TRS(Vector3.zero, spline.GetRotation(s), Vector3.one);
                mat = transform.localToWorldMatrix * mat;
                return MathUtils.QuaternionFromMatrix(mat);
            }
        } else {
            return spline.GetRotation(s);
        }
    }

    // Return the index on the path that lies dist behind the given index, going in reverse along the path nodes.
    public float GetIndexBehindIndex(float s, float dist) {
        // Only one wrap is applied, so s must lie within one path length of [0, path.Length).
        if (s < 0) {
            s += path.Length;
        }

        if (s >= path.Length) {
            s -= path.Length;
        }

        int i = Mathf.FloorToInt(s);
        float t = s - i;

        while (true) {

            int next = i + 1;
            if (next >= path.Length) {
                next -= path.Length;
            }

            Vector3 p0 = path[i].localPosition;
            Vector3 p3 = path[next].localPosition;

            Vector3 d03 = p3 - p0;
            float length = d03.magnitude;

            if (dist < length * t) {
                return i + t - dist / length;
            } else {
                dist -= length * t;
                t = 1;
                i--;
                if (i < 0) {
                    i += path.Length;
                }
            }
        }
    }

    // Returns how many path nodes are left from this point.
    public int GetNodesLeft(float f) {
        // f is in node units. With PathLength 5, f 2.7 floors to 2 and leaves 3 nodes.
        f = spline.WrapS(f);

        int i = Mathf.FloorToInt(f);
        return Mathf.Clamp(spline.PathLength - i, 0, spline.PathLength);
    }

    // Returns if this point is in front of the end node
    public bool IsPathFinished(float f) {
        // Compares the raw f, so a value already wrapped by WrapS never reports finished.
        return f >= spline.PathLength;
    }

#region Closest-Queries

    /// <summary>
    /// The closest queries need an initialized track. searchLast and subdivides pass to the spline
    /// unchanged.
    /// </summary>
    public void GetClosest(Vector3 point, out float resultS, out Vector3 resultPoint, bool searchLast = true)
    {
        spline.GetClosest(point, out resultS, out resultPoint, searchLast);
    }

    public void GetClosest(Vector3 point, int subdivides, out float resultS, out Vector3 resultPoint, bool searchLast = true)
    {
        spline.GetClosest(point, subdivides, out resultS, out resultPoint, searchLast);
    }

    public float GetClosestS(Vector3 point, bool searchLast = true)
    {
        return spline.GetClosestS(point, searchLast);
    }

    public float GetClosestS(Vector3 point, int subdivides, bool searchLast = true)
    {
        return spline.GetClosestS(point, subdivides, searchLast);
    }

    public Vector3 GetClosestPoint(Vector3 point, bool searchLast = true)
    {
        return spline.GetClosestPoint(point, searchLast);
    }

    public Vector3 GetClosestPoint(Vector3 point, int subdivides, bool searchLast = true)
    {
        return spline.GetClosestPoint(point, subdivides, searchLast);
    }

    #endregion
}
