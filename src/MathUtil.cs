using UnityEngine;

public static class MathUtil
{
	const float kEpsilon = 1e-5f;

	public static bool AreEqual(float a, float b)
	{
		return Mathf.Abs(a - b) < kEpsilon;
	}

	/// <summary>
	/// Clamps each component on its own, so a point outside a box lands on its nearest edge.
	/// </summary>
	public static Vector2 Clamp(Vector2 v, Vector2 min, Vector2 max)
	{
		return new Vector2(Mathf.Clamp(v.x, min.x, max.x), Mathf.Clamp(v.y, min.y, max.y));
	}

	public static Vector2 CompMul(Vector2 a, Vector2 b)
	{
		return new Vector2(a.x * b.x, a.y * b.y);
	}
}
