/*
 * Holds the four control points of a cubic Bezier curve and returns points on it in two ways.
 * Evaluate uses cached polynomial coefficients, which CheckForChanges rebuilds whenever a public
 * control point differs from its cached copy. MakeCurve weights the public control points directly
 * on every call.
 */
using UnityEngine;

public class BezierCurve
{
	public Vector3 ControlPoint1, ControlPoint2, ControlPoint3, ControlPoint4;
	float AX, AY, AZ, BX, BY, BZ, CX, CY, CZ;
	private Vector3 CP1 = Vector3.zero, CP2 = Vector3.zero, CP3 = Vector3.zero, CP4 = Vector3.zero;

	public BezierCurve(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
	{
		ControlPoint1 = p1;
		ControlPoint2 = p2;
		ControlPoint3 = p3;
		ControlPoint4 = p4;

		CheckForChanges();
	}

	// Recalculates the optimization fields if the control points are changed
	public void CheckForChanges()
	{
		// Each public point is compared with the copy taken at the last Recalculate. The copies
		// start at zero, so the constructor's call builds the coefficients unless all four points
		// are zero, in which case the zero coefficients already fit.
		if (CP1 != ControlPoint1 || CP2 != ControlPoint2 || CP3 != ControlPoint3 || CP4 != ControlPoint4)
			Recalculate();
	}

	private void Recalculate()
	{
		CP1 = ControlPoint1;
		CP2 = ControlPoint2;
		CP3 = ControlPoint3;
		CP4 = ControlPoint4;
		
		CX = 3 * (CP1.x + CP2.x - CP1.x);
		BX = 3 * (CP4.x + CP3.x - (CP1.x + CP2.x)) - CX;
		// A is chosen so that A + B + C equals CP4 minus CP1. This makes Evaluate(1) land exactly
		// on ControlPoint4, while Evaluate(0) returns CP1.
		AX = CP4.x - CP1.x - CX - BX;
		
		CY = 3 * (CP1.y + CP2.y - CP1.y);
		BY = 3 * (CP4.y + CP3.y - (CP1.y + CP2.y)) - CY;
		AY = CP4.y - CP1.y - CY - BY;
		
		
		CZ = 3 * (CP1.z + CP2.z - CP1.z);
		BZ = 3 * (CP4.z + CP3.z - (CP1.z + CP2.z)) - CZ;
		AZ = CP4.z - CP1.z - CZ - BZ;
	}
	
	public Vector3 Evaluate(float t)
	{
		CheckForChanges();
		
		float t2 = t * t;
		float t3 = t * t * t;
		
		float tx = AX * t3 + BX * t2 + CX * t + CP1.x;
		float ty = AY * t3 + BY * t2 + CY * t + CP1.y;
		float tz = AZ * t3 + BZ * t2 + CZ * t + CP1.z;
		return new Vector3(tx, ty, tz);
	}	

	public Vector3 MakeCurve(float time)
	{
		float u = 1 - time;
		float tt = time * time; //t squared
		float uu = u * u; //u squared
		float uuu = uu * u; //u cubed
		float ttt = tt * time; //t cubed

		// The four weights always sum to one; at time 0.5 they are 0.125, 0.375, 0.375 and 0.125.
		Vector3 position = uuu * ControlPoint1;
		position += 3 * uu * time * ControlPoint2;
		position += 3 * u * tt * ControlPoint3; 
		position += ttt * ControlPoint4; 
		return position;
	}
}
