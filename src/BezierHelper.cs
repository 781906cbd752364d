using UnityEngine;

/// <summary>
/// Points and directions along a quadratic Bezier curve from p0 to p2 bent towards p1.
/// </summary>
public static class BezierHelper
{
	public static Vector3 CalculateBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		float u = 1f - t;
		return u * u * p0 + 2f * u * t * p1 + t * t * p2;
	}

	public static Vector3 GetDirection(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return (2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1)).normalized;
	}
}
