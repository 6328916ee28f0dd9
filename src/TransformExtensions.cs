/*
 * Extension methods on Transform for searching up the hierarchy, resetting local values,
 * reparenting, and setting a single position axis in world or local space.
 */
using UnityEngine;

public static class TransformExtensions
{
	/// <summary>
	/// Starts at the parent, not at t itself, and climbs until a component of type T is found;
	/// returns null when no ancestor has one.
	/// </summary>
	public static T FindComponentInParent<T>(this Transform t) where T : Component
	{
		T result = null;
		while (!result && t.parent != null) {
			t = t.parent;
			result = t.GetComponent<T>();
		}
		return result;
	}
	/// <summary>
	/// Searches the root's whole hierarchy, so the result also includes components on t, its
	/// siblings and its descendants, not only its ancestors.
	/// </summary>
	public static T[] FindComponentsInParents<T>(this Transform t) where T : Component
	{
		return t.root.GetComponentsInChildren<T>();
	}
	public static void Reset(this Transform t)
	{
		t.ResetPosition();
		t.ResetRotation();
		t.ResetScale();
	}
	public static void ResetPosition(this Transform t)
	{
		t.localPosition = Vector3.zero;
	}
	public static void ResetRotation(this Transform t)
	{
		t.localRotation = Quaternion.identity;
	}
	public static void ResetScale(this Transform t)
	{
		t.localScale = Vector3.one;
	}
	/// <summary>
	/// With worldPositionStays false, the old local position, rotation and scale are reapplied
	/// under the new parent; with true, all three are reset to zero, identity and one.
	/// </summary>
	public static void SetParent(this Transform t, Transform parent, bool worldPositionStays = false)
	{
		Vector3 pos = t.localPosition;
		Quaternion rot = t.localRotation;
		Vector3 scale = t.localScale;
		t.parent = parent;
		if (!worldPositionStays) {
			t.localPosition = pos;
			t.localRotation = rot;
			t.localScale = scale;
		} else {
			t.Reset();
		}
	}
	// Position
	public static void SetX(this Transform t, float x)
	{
		// Builds a whole new vector because position returns a copy, so its components can't be
		// assigned one at a time.
		t.position = new Vector3(x, t.position.y, t.position.z);
	}
	public static void SetY(this Transform t, float y)
	{
		t.position = new Vector3(t.position.x, y, t.position.z);
	}
	public static void SetZ(this Transform t, float z)
	{
		t.position = new Vector3(t.position.x, t.position.y, z);
	}
	// LocalPosition
	public static void SetLocalX(this Transform t, float x)
	{
		t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z);
	}
	public static void SetLocalY(this Transform t, float y)
	{
		t.localPosition = new Vector3(t.localPosition.x, y, t.localPosition.z);
	}
	public static void SetLocalZ(this Transform t, float z)
	{
		t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, z);
	}
}
