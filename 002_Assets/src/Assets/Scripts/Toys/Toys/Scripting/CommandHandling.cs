using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Method attribute. By adding this attribute to a method, it is registered as a possible thing that can be invoked by the input string.
/// </summary>
public sealed class Command : Attribute 
{

}
/// <summary>
/// Processes strings, and finds methods that exist by method names in the input string.
/// </summary>
static public class Utility
{
	///<summary>
	/// Sorts the array using the specified comparison.
	/// </summary>
	/// <param name="array"> Array to sort. </param>
	/// <param name="comparison"> Method to compare </param>
	static public T[] Sort<T>(T[] array, Comparison<T> comparison)
	{
		// Sorts a copy; the input array is left as it was and a new array is returned.
		List<T> list = new List<T>(array);

		list.Sort(comparison);

		return list.ToArray();
	}

	public static float Clamp01(float value) {
		if (value > 1F)
			return 1F;
		else if (value < 0F)
			return 0F;
		else
			return value;
	}	
	
	public static float Clamp (float value, float min, float max) {
		if (value > max)
			return max;
		else if (value < min)
			return min;
		else
			return value;
	}
	
	public static float SmoothStep01 (float value) {
		// 3v² - 2v³ maps 0, 0.5 and 1 to themselves with zero slope at both ends. The input is not
		// clamped.
		return value * value * (3F - 2F * value);
	}
	
	public static float SmoothStep (float from, float to, float value) {
		
		value = SmoothStep01(value);
			
		// Example: from 0 to 10 at 0.25 gives 1.5625.
		return (1F - value) * from + value * to;
	}
	
	public static Quaternion QuaternionSmoothDamp (Quaternion current, Quaternion target, ref Vector3 currentVelocity, float smoothTime) {
		
		// Rotations are damped as forward vectors of length 20. LookRotation then uses world up,
		// so any roll is lost; the overload below also damps the up vector to keep it.
		Vector3 currentVect = current * Vector3.forward * 20F;
		Vector3 targetVect = target * Vector3.forward * 20F;
			
		Vector3 smooth = Vector3.SmoothDamp(currentVect, targetVect, ref currentVelocity, smoothTime);
			
		return Quaternion.LookRotation(smooth.normalized);
	}
	
	public static Quaternion QuaternionSmoothDamp (Quaternion current, Quaternion target, ref Vector3 fwdVelocity, ref Vector3 upVelocity, float smoothTime) {
		
		Vector3 fwdVect = current * Vector3.forward * 20F;
		Vector3 tgtFwdVect = target * Vector3.forward * 20F;
		
		Vector3 upVect = current * Vector3.up * 20F;
		Vector3 tgtUpVect = target * Vector3.up * 20F;
		
		Vector3 smoothFwd = Vector3.SmoothDamp(fwdVect, tgtFwdVect, ref fwdVelocity, smoothTime);
		Vector3 smoothUp = Vector3.SmoothDamp(upVect, tgtUpVect, ref upVelocity, smoothTime);
			
		return Quaternion.LookRotation(smoothFwd.normalized, smoothUp.normalized);
	}
	
	//Sets the form of the timeflow conforming to the current animation. 
	//Suitable for object or camera animation.
	//  (t) current time parameter, start at 0
	//  (start) value
	//  (change) delta value
	public static float EaseInCubic(float t, float start, float change) {
		// t runs from 0 to 1; at t = 1 the result is start + change.
		return change * t * t * t + start;
	}
	
	public static float EaseOutCubic(float t, float start, float change) {
		// Shifting t by one gives (t-1)³ + 1; for example, t = 0.5 yields start + 0.875 * change.
		t--;
		return change * (t * t * t + 1) + start;
	}
	
	/// <summary>
	/// RGB lerp.
	/// Interpolates two colors based on RGB values of the color.
	/// </summary>
	/// <returns>
	/// The interpolated color.
	/// </returns>
	public static Color RGBLerp (Color c1, Color c2, float value) {
		
		// Alpha is not interpolated; the three-argument Color sets it to 1.
		return new Color(c1.r + (c2.r - c1.r) * value, c1.g + (c2.g - c1.g) * value, c1.b + (c2.b - c1.b) * value);
	}
	
	/// <summary>
	/// Smallest difference between two angles
	/// </summary>
	/// <returns>
	/// 0 - 180 
	/// </returns>
	public static float DeltaAngle (float current, float target, out float direction)
	{
		float positive;
		float negative;

		// Inputs are expected in [0,360). Example: current 350, target 10 gives positive 20 and
		// negative 340, so it returns 20 with direction +1. A tie at 180 goes to the negative
		// direction.
		if (current < target)
		{
			positive = target - current;
			negative = 360f - target + current;
		}
		else
		{
			negative = current - target;
			positive = 360f - current + target;
		}

		if (positive < negative)
		{
			direction = 1.0f;
			return positive;
		}
		else
		{
			direction = -1.0f;
			return negative;
		}
	}

	/// <summary>
	/// Same rule on a ring of cyclicLength steps. Example: current 1, target 6, length 8 gives
	/// positive 5 and negative 3, so it returns 3 with direction -1. Equal inputs return 0.
	/// </summary>
	public static int CyclicDistanceTo (int current, int target, int cyclicLength, out int direction) {

		int positive;
		int negative;

		if (current < target)
		{
			positive = target - current;
			negative = cyclicLength - target + current;
		}
		else
		{
			negative = current - target;
			positive = cyclicLength - current + target;
		}

		if (positive < negative)
		{
			direction = 1;
			return positive;
		}
		else
		{
			direction = -1;
			return negative;
		}
	}
	
	public static Quaternion QuaternionFromPitch (float angleY) {
		const float Deg2Rad = 3.14159265358979323846f / 180f;
		// Rotation about the Y axis from a half angle; 90 gives (0, 0.707, 0, 0.707).
		float angle = angleY * 0.5f * Deg2Rad;
		return new Quaternion(0f, Mathf.Sin(angle), 0f, Mathf.Cos(angle));
	}
	
	public static Quaternion QuaternionFromNormal (Vector3 normal) {		
		// (0, -z, y) has a zero dot product with the normal, so it can serve as forward while the
		// normal becomes up.
		return Quaternion.LookRotation(new Vector3(0, -normal.z, normal.y), normal);
	}
	
	public static float ApproximateDistance (Vector3 a, Vector3 b) {
		return ApproximateLength(b - a);
	}
	
	public static float ApproximateLength (Vector3 v) {
		float x, y, z, temp;
		x = v.x;
		
		if (x < 0F)
			x = -x;
		
		y = v.y;
		
		if (y < 0F)
			y = -y;
			
		z = v.z;
		
		if (z < 0F)
			z = -z;
		
		// After the swaps x holds the largest magnitude; y and z order does not matter because
		// they are summed.
		if (x < y) {
			temp = x;
			x = y;
			y = temp;
		}
		
		if (x < z) {
			temp = x;
			x = z;
			z = temp;
		}
		
		// Example: (3,4,0) gives 4*0.9375 + 3*0.375 = 4.875 against an exact 5.
		return x * 0.9375F + (y + z) * 0.3750F;
	}
	
	/// <summary>
	/// Particular kind of ApproximateLength that only uses variables x and y.
	/// </summary>
	public static float ApproximateLength (float x, float y) {
	
		float mn, mx;
		
		if (x < 0)
			x = -x;
		if (y < 0)
			y = -y;
			
		if (x < y) {
			mn = x;
			mx = y;
		}
		else {
			mn = y;
			mx = x;
		}
		 
		// Example: (3,4) gives about 4.995 against an exact 5.
		return mx * 0.941246F + mn * 0.41F;
	}
	
	private static System.Random myRandom = new System.Random();
	
	public static bool IsPowerOfTwo(uint x)
	{
		// Zero also returns true, since 0 - 1 wraps to uint.MaxValue and the AND is 0.
		return (x & (x - 1u)) == 0u;
	}

	#region Deterministic random number generator

	/// <summary>
	/// Fixed seeds give the same sequence on every run. The state is shared by all callers, and
	/// using it from elsewhere shifts the sequence.
	/// </summary>
	private static uint seed_z = 362436069; 
	private static uint seed_w = 521288629;

	public static uint RandomUInt ()
	{
		// Each seed is updated from its low 16 bits times a constant plus its high 16 bits; the
		// two are combined into one 32-bit result.
		seed_z = 36969u * (seed_z & 65535u) + (seed_z >> 16); 
		seed_w = 18000u * (seed_w & 65535u) + (seed_w >> 16); 
		return (seed_z << 16) + seed_w; 
	}

	public static float RandomFloat ()
	{
		// The constant is about 1/2^32, scaling the full uint range onto 0 to 1.
		return RandomUInt() * 2.32830643653869629E-10f;
	}

	public static float RandomFloat (float max)
	{
		return RandomFloat() * max;
	}

	public static float RandomFloat (float min, float max)
	{
		return min + RandomFloat() * (max - min);
	}
	#endregion

	/// <summary>
	/// Outputs a random item from a list (no weights)
	/// </summary>
	public static T Random<T> (T[] list)
	{
		if (list == null || list.Length == 0) return default(T);
		if (list.Length == 1) return list[0];

		int i;
		// Uses Unity's generator, not the deterministic one above. The integer Range excludes its
		// max, so every index can be chosen.
		i = UnityEngine.Random.Range(0, list.Length);

		return list[i];
	}
	/// <summary>
	/// Outputs a random item from a list (no weights)
	/// </summary>
	public static T Random<T> (T[] list, ref int notIndex)
	{
		if (list.Length == 0) return default(T);
		if (list.Length == 1)
		{
			notIndex = 0;
			return list[0];
		}

		int i;
		// Draws from Length-1 slots and steps over notIndex, so the previous pick is never
		// repeated. Example: length 4, notIndex 2 draws 0..2 and maps 2 to 3, giving 0, 1 or 3.
		// The chosen index is written back for the next call.
		i = UnityEngine.Random.Range(0, list.Length - 1);

		if (i >= notIndex)
		{
			i++;
		}

		notIndex = i;

		return list[i];
	}
	/// <summary>
	/// Outputs a random item from a list (no weights)
	/// </summary>
	public static T Random<T> (List<T> list)
	{
		if (list == null || list.Count == 0) return default(T);
		if (list.Count == 1) return list[0];

		int i;
		i = UnityEngine.Random.Range(0, list.Count);

		return list[i];
	}
	
	public static T[] Shuffle<T>(T[] list)
	{
	    return Shuffle(list, myRandom);
	}
	
	public static T[] Shuffle<T>(T[] list, System.Random rnd)
	{
	    int n = list.Length;
		T temp;
	    while (n >= 1)
	    {
	        n--;
	        // Walking from the end, position n is swapped with a random index in [n, Length). The
	        // array passed in is shuffled in place and returned.
	        int k = rnd.Next(n, list.Length);
	        
			temp = list[k];
	        
			list[k] = list[n];
	        list[n] = temp;
	    }
	
	    return list;
	}

	public static T[] Shuffle<T>(ICollection<T> list)
	{
		return Shuffle(list, myRandom);
	}

	public static T[] Shuffle<T>(ICollection<T> list, System.Random random)
	{
		// Shuffles a copy; the collection itself is not reordered.
		T[] newList = new T[list.Count];
		list.CopyTo(newList, 0);
		return Shuffle(newList, random);
	}
	
	
	public static void InsertSorted<T>(List<T> sortedList, T newItem)where T : IComparable<T>
	{
		// The list must already be sorted by CompareTo. Items not smaller than the last are
		// appended, and items not greater than the first go to the front.
		if (sortedList.Count == 0 || sortedList[sortedList.Count - 1].CompareTo(newItem) <= 0)
		{
			sortedList.Add(newItem);
		}
		else if (sortedList[0].CompareTo(newItem) >= 0)
		{
			sortedList.Insert(0, newItem);
		}
		else
		{
			int index = sortedList.BinarySearch(newItem);
			if (index < 0)
			{
				// A negative result is the complement of the insertion point; -3 means insert at
				// 2.
				index = ~ index;
			}

			sortedList.Insert(index, newItem);
		}

	}
	
	public static Color HSVToRGB(float h, float s, float v, float alpha)
	{
		if(s == 0)
        	return new Color(v,v,v, alpha);
		
        // h is in degrees and is split into 60° sectors; s and v run from 0 to 1. Example: h 120,
        // s 1, v 1 gives sector 2 and (0,1,0).
        h /= 60;
        int i = System.Convert.ToInt32(Mathf.Floor(h));
        float f = h - i;
        float w = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
 
        switch(i)
		{
			case 0:
				return new Color(v,t,w, alpha);
			case 1:
                return new Color(q,v,w, alpha);
			case 2:
				return new Color(w,v,t, alpha);
			case 3:
				return new Color(w,q,v, alpha);
			case 4:
				return new Color(t,w,v, alpha);
			default:
				return new Color(v,w,q, alpha);
		}
	}
	
	/// <summary>
	/// NormalizeAngle
	/// Returns an angle so that the result is in [0,360)
	/// </summary>
	public static float NormalizeAngle(float angle)
	{
		// C# % keeps the sign of the dividend, so -30 stays -30 and is lifted to 330.
		angle = angle % 360;
		if (angle < 0)
		{
			angle += 360;
		}
		return angle;
	}
	
	/// <summary>
	/// NormalizeAngle
	/// Returns an angle so that the result is in [0,90)
	/// </summary>
	public static float NormalizeAngleTo90(float angle)
	{
		// Same rule: -30 becomes 60.
		angle = angle % 90;
		if (angle < 0)
		{
			angle += 90;
		}
		return angle;
	}

	/// <summary>
	/// SplitArguments
	/// Command line style argument separation, handles quotes.
	/// </summary>
	public static string[] SplitArguments (string commandLine)
	{
		// Unquoted spaces and the quote marks themselves become newlines, then the string is split
		// on them with empty pieces dropped. Each quote kind is literal inside the other. Example:
		// say "hi there" x gives say, hi there, x. A newline in the input also splits.
		char[] parmChars = commandLine.ToCharArray ();

		bool inQuote = false;
		bool inDoubleQuote = false;
		for (int index = 0; index < parmChars.Length; index++) {

			if (parmChars [index] == '\"' && !inDoubleQuote) {
				inQuote = !inQuote;
				parmChars [index] = '\n';
			}
			if (parmChars [index] == '\'' && !inQuote) {
				inDoubleQuote = !inDoubleQuote;
				parmChars [index] = '\n';
			}
			if (!inQuote && !inDoubleQuote && parmChars [index] == ' ') parmChars [index] = '\n';
		}
		return (new string (parmChars)).Split (new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
	}
	
	/// <summary>
	/// Invoke
	/// Executes a command with the given arguments. The method must take strings and primitive values as arguments. This function will convert the arguments to the type needed, if possible.
	/// If more arguments are passed then there are in use in the command, the extra commands are ignored (but cause no other harm) If fewer arguments are passed then the method had, instances of types are created with their empty constructors.
	/// </summary>
	public static bool ExecuteCommand<T>(T instance, string[] args)
	{
		try {

			// IgnoreCase matches the command name regardless of case; static and non-public
			// methods are also eligible. Overloads sharing a name make GetMethod throw, which is
			// logged and returns false.
			BindingFlags bindingFlags = BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.InvokeMethod;

			BindingFlags typeFlags = BindingFlags.InvokeMethod | 
				BindingFlags.Public | BindingFlags.NonPublic | 
					BindingFlags.Static;

		MethodInfo info = typeof(T).GetMethod(args[0],bindingFlags);

		// Only methods marked with Command can be invoked.
		if (info == null || info.GetCustomAttributes(typeof(Command),true).Length == 0) {
			return false;
		}

		ParameterInfo[] parms = info.GetParameters();
		System.Object[] convertedParms = new System.Object[parms.Length];

		for (int j = 0; j < parms.Length; j++) {
			System.Type type = parms[j].ParameterType;
			// args[0] is the method name, so parameter j takes args[j+1]; extra arguments are
			// ignored.
			if (j < args.Length - 1) {
				//if the function wants a string, we're done!
				if (type.Equals(typeof(string))) {
					convertedParms[j] = args[j+1];
				
				} else {
					//it wants some other sort of primitive type, and wants it to have the parser!
					MethodInfo parse = type.GetMethod("Parse",typeFlags,null,new Type[1]{typeof(string)},null);
					convertedParms[j] = parse.Invoke(null,new System.Object[1]{args[j+1]});
				}


			} else {

				if (type.Equals(typeof(string))) {
					// Missing string parameters become empty. Other missing ones are built by
					// Activator, giving 0 for an int, or throw for types without a parameterless
					// constructor.
					convertedParms[j] = string.Empty;

					continue;
				}
				//they didn't give enough parms, fill in with defaults or "missing"
				convertedParms[j] = Activator.CreateInstance(type);
			}

		}

			// The command's return value is discarded. Exceptions thrown by the command, and an
			// empty args array, also land in the catch.
			info.Invoke(instance,convertedParms);
			return true;
		} catch (Exception ex) {
			Debug.LogError(ex);

		}
		return false;
	}

	public static byte[] SubArray(byte[] buf, int start, int len)
	{
		byte[] ret = new byte[len];
		// Throws if start + len runs past the end of buf.
		System.Buffer.BlockCopy(buf, start, ret, 0, len);
		return ret;
	}
	
	public static byte[] ToBytes(string str) {
        byte[] b = new byte[str.Length];
        for (int i = 0; i < b.Length; i++) {
            char ch = str[i];
            // One byte per char: codes 1 to 255 are kept, while 0 and anything above 255 become
            // '?'.
            b[i] = (0 < ch && ch <= 255) ? (byte) ch : (byte) '?';
        }
        return b;
    }
	
	public static string ToString(byte[] bytes) {
        StringBuilder sb = new StringBuilder(bytes.Length);
        for (int i = 0; i < bytes.Length; i++) {
            // Each byte becomes the char with the same code.
            sb.Append((char)bytes[i]);
        }
        return sb.ToString();
    }
	
	public static bool DoesBoundsOverlap (Bounds a, Bounds b) {
		
		Vector3 minA = a.center - a.extents;
		Vector3 maxA = a.center + a.extents;
		
		Vector3 minB = b.center - b.extents;
		Vector3 maxB = b.center + b.extents;
		
		// Boxes that only touch at an edge count as overlapping.
		return (minA.x <= maxB.x && minB.x <= maxA.x) && // overlap on x-axis
			(minA.y <= maxB.y && minB.y <= maxA.y) && // overlap on y-axis, and
			(minA.z <= maxB.z && minB.z <= maxA.z); // overlap on z-axis
	}
	
	public static int CountChars (string str, char chr) {
		
		int num = 0;
		
		foreach (char c in str) {
			
			if (c == chr) {
				num++;
			}
		}
		
		return num;
	}
	
	/// Performs an intersection test between a 2D line segment and a circle.
	/// 
	/// Based on the Quadratic Intersection Test, along with a simple test to see whether
	/// the line segment is actually long enough to reach the circle, since it is finite
	/// and not endless like a line.
	public static bool CircleLineSegmentIntersectionTest(Vector2 p1, Vector2 p2, Vector2 q, float r)
	{
		// Calculate the vector from p1 to p2, and from p1 to the center of the circle
		Vector2 v1 = p2 - p1;
		Vector2 v2 = p1 - q;

		// Calculate the different parts of the quadratic equation.
		float a = Vector2.Dot(v1, v1);
		// These are the coefficients of |p1 + t*v1 - q|² = r², where t in [0,1] lies on the
		// segment.
		float b = 2.0f * Vector2.Dot(v2, v1);
		float c = Vector2.Dot(v2, v2) - r * r;

		// If we take the square root of a negative value, it won't result in a usable number. Therefore
		// we make sure to is equal to, or greater than 0.
		float disc = b * b - 4.0f * a * c;

		if (disc < 0.0f)
		{
			return false;
		}

		// The disc has to be a positive value at this point. Therefore we calculate the square root of it.
		disc = Mathf.Sqrt(disc);

		// Calculate the intersection points.
		float t1 = (-b + disc) / (2.0f * a);
		float t2 = (-b - disc) / (2.0f * a);

		// Check whether the intersection points are on the line segment, or not.
		// It is on the line segment if it's value is greater than 0.0f, and less than 1.0f.
		if (t1 >= 0.0f && t1 <= 1.0f)
		{
			return true;
		}
		// A segment lying wholly inside the circle has both roots outside [0,1] and so returns
		// false.
		if (t2 >= 0.0f && t2 <= 1.0f)
		{
			return true;
		}

		return false;
	}
	
	public static void Fill<T>(T[] array, T value)
	{
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = value;
		}
	}
	
	/// <summary>
	/// Outside the editor, calls and their argument evaluation are removed entirely.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Assert(object condition)
	{
		if (condition == null)
		{
			Debug.LogError("Assert failed: Null Reference");
			// Pauses the editor so the failure can be inspected.
			Debug.Break();
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void Assert(bool condition)
	{
		if (condition == false)
		{
			Debug.LogError("Assert failed");
			Debug.Break();
		}
	}
	
	public static void CountElements<T>(IEnumerable<T> array, out T[] unique, out int[] counts)
	{
		EqualityComparer<T> cmp = EqualityComparer<T>.Default;
		
		List<T> elements = new List<T>();
		List<int> elementCounts = new List<int>();
		foreach (var elem in array)
		{
			// Linear search per element makes this O(n²). unique keeps first-seen order, and
			// counts line up with it by index.
			int index = elements.FindIndex(delegate(T e) { return cmp.Equals(e, elem); });
			if (index < 0)
			{
				elements.Add(elem);
				elementCounts.Add(1);
			}
			else
			{
				elementCounts[index]++;
			}
		}
		
		unique = elements.ToArray();
		counts = elementCounts.ToArray();
	}
	
	public static Transform FindChildRecursive(Transform t, string name)
	{
		// Depth-first, checking the node itself before its children; the first match in child
		// order wins.
		if (t.name == name) return t;
		
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform result = FindChildRecursive(t.GetChild(i), name);
			if (result != null) return result;
		}

		return null;
	}

	/// <summary>
	///  Returns true if the float is between two numbers.
	///  Min and Max are inclusive
	/// </summary>
	/// <param name="number">The number to check</param>
	/// <param name="min">The lower bounds</param>
	/// <param name="max">The higher bounds</param>
	/// <returns>If its true or not</returns>
	public static bool RangeOf<T>(this T number, T min, T max) where T : IComparable<T>
	{
		// Both bounds are inclusive. Callable as an extension on any comparable value.
		return number.CompareTo(min) >= 0 && number.CompareTo(max) <= 0;
	}
}
