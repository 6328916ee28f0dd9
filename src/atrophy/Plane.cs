using UnityEngine;

namespace atrophy
{
	/// <summary>
	/// A plane through a point, facing along a normal.
	/// </summary>
	public struct Plane
	{
		Vector3 mPoint;
		Vector3 mNormal;

		public Plane(Vector3 point, Vector3 normal)
		{
			mPoint = point;
			mNormal = normal.normalized;
		}

		/// <summary>
		/// Positive on the side the normal faces, negative behind it.
		/// </summary>
		public float GetSignedDistance(Vector3 point)
		{
			return Vector3.Dot(mNormal, point - mPoint);
		}

		/// <summary>
		/// The ray runs from start over the length of dir; t is the crossing point in units of dir
		/// (start + t * dir). False when the ray runs parallel to the plane or ends before it.
		/// </summary>
		public bool IntersectWithRay(out float t, Vector3 start, Vector3 dir)
		{
			float along = Vector3.Dot(mNormal, dir);
			t = 0f;
			if (Mathf.Abs(along) < 1e-8f)
				return false;

			t = -GetSignedDistance(start) / along;
			return t >= 0f && t <= 1f;
		}
	}
}
