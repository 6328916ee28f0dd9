/*
 * Helpers that return a new Vector3, either with one component replaced or with each component
 * snapped to a multiple of a step.
 */
using UnityEngine;

public static class Vector3Extensions
{
	public static Vector3 SetX(this Vector3 v, float x)
	{
		return new Vector3(x, v.y, v.z);
	}
	public static Vector3 SetY(this Vector3 v, float y)
	{
		return new Vector3(v.x, y, v.z);
	}
	public static Vector3 SetZ(this Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	/// <summary>
	/// Snaps each axis to the nearest multiple of val; with val 0.5, x = 1.3 gives 1.3 / 0.5 = 2.6,
	/// which rounds to 3, and 3 × 0.5 = 1.5.
	/// </summary>
	public static Vector3 RoundTo(this Vector3 v, float val) {
		Vector3 result;
		result.x = Mathf.Round(v.x / val) * val;
		result.y = Mathf.Round(v.y / val) * val;
		result.z = Mathf.Round(v.z / val) * val;
		return result;
	}
}
