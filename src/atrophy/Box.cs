using UnityEngine;

namespace atrophy
{
	/// <summary>
	/// An axis-aligned box between two corners.
	/// </summary>
	public struct Box
	{
		Vector3 mMin;
		Vector3 mMax;

		public Box(Vector3 min, Vector3 max)
		{
			mMin = min;
			mMax = max;
		}

		/// <summary>
		/// Points on the faces count as inside.
		/// </summary>
		public bool Contains(Vector3 point)
		{
			return point.x >= mMin.x && point.x <= mMax.x
				&& point.y >= mMin.y && point.y <= mMax.y
				&& point.z >= mMin.z && point.z <= mMax.z;
		}

		/// <summary>
		/// The ray runs from start over the length of dir; t is where it enters the box in units of
		/// dir (0 when it starts inside). False when it passes the box or ends before reaching it.
		/// </summary>
		public bool IntersectWithRay(out float t, Vector3 start, Vector3 dir)
		{
			float enter = 0f, exit = 1f;
			t = 0f;
			if (!Clip(start.x, dir.x, mMin.x, mMax.x, ref enter, ref exit)
				|| !Clip(start.y, dir.y, mMin.y, mMax.y, ref enter, ref exit)
				|| !Clip(start.z, dir.z, mMin.z, mMax.z, ref enter, ref exit))
				return false;

			t = enter;
			return true;
		}

		// narrows [enter, exit] to where the ray lies between the box's faces on one axis
		static bool Clip(float start, float dir, float min, float max, ref float enter, ref float exit)
		{
			if (Mathf.Abs(dir) < 1e-8f)
				return start >= min && start <= max;

			float t0 = (min - start) / dir;
			float t1 = (max - start) / dir;
			enter = Mathf.Max(enter, Mathf.Min(t0, t1));
			exit = Mathf.Min(exit, Mathf.Max(t0, t1));
			return enter <= exit;
		}
	}
}
