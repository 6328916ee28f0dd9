// Stand-in for Camera Path Animator: CameraPath and its point lists (speeds, events, target activity).
// The path runs straight between its points (local to the path's transform); percentages are of its length.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class CameraPathPoint
{
	[Range(0f, 1f)] public float percent;
}

[Serializable]
public partial class CameraPathSpeed : CameraPathPoint
{
	public float speed = 10f;
}

/// <summary>
/// Calls methodName on target (SendMessage) when the animator passes percent.
/// </summary>
[Serializable]
public partial class CameraPathEvent : CameraPathPoint
{
	public GameObject target;
	public string methodName;
}

/// <summary>
/// From percent on, the path's targets are active or not.
/// </summary>
[Serializable]
public partial class CameraPathTarget : CameraPathPoint
{
	public bool active = true;
}

[Serializable]
public partial class CameraPathPointList<T> where T : CameraPathPoint
{
	public bool listEnabled = true;
	public List<T> points = new List<T>();

	public int numberOfPoints { get { return points.Count; } }
	public T this[int index] { get { return points[index]; } }
}

[Serializable] public partial class CameraPathSpeedList : CameraPathPointList<CameraPathSpeed> { }
[Serializable] public partial class CameraPathEventList : CameraPathPointList<CameraPathEvent> { }
[Serializable] public partial class CameraPathTargetList : CameraPathPointList<CameraPathTarget> { }

public partial class CameraPath : MonoBehaviour
{
	public Vector3[] points = new Vector3[0];
	public CameraPathSpeedList speedList = new CameraPathSpeedList();
	public CameraPathEventList eventList = new CameraPathEventList();
	public CameraPathTargetList targetList = new CameraPathTargetList();

	Vector3 WorldPoint (int i) { return transform.TransformPoint(points[i]); }

	public float pathLength {
		get {
			float length = 0f;
			for (int i = 1; i < points.Length; ++i) length += Vector3.Distance(WorldPoint(i - 1), WorldPoint(i));
			return length;
		}
	}

	/// <summary>
	/// The segment at percentage (clamped to 0..1) of the length, and how far along it.
	/// </summary>
	void FindSegment (float percentage, out int index, out float t)
	{
		index = 0;
		t = 0f;
		float remaining = Mathf.Clamp01(percentage) * pathLength;
		for (int i = 1; i < points.Length; ++i) {
			float seg = Vector3.Distance(WorldPoint(i - 1), WorldPoint(i));
			index = i - 1;
			if (remaining <= seg || i == points.Length - 1) {
				t = seg > 0f ? Mathf.Clamp01(remaining / seg) : 0f;
				return;
			}
			remaining -= seg;
		}
	}

	public Vector3 GetPathPosition (float percentage)
	{
		if (points.Length == 0) return transform.position;
		if (points.Length == 1) return WorldPoint(0);
		int i;
		float t;
		FindSegment(percentage, out i, out t);
		return Vector3.Lerp(WorldPoint(i), WorldPoint(i + 1), t);
	}

	/// <summary>
	/// The unit direction of travel at percentage; forward when the path has no length.
	/// </summary>
	public Vector3 GetPathDirection (float percentage)
	{
		if (points.Length < 2) return transform.forward;
		int i;
		float t;
		FindSegment(percentage, out i, out t);
		Vector3 d = WorldPoint(i + 1) - WorldPoint(i);
		return d.sqrMagnitude > 0f ? d.normalized : transform.forward;
	}

	/// <summary>
	/// Speed from the speed list, straight between its points and flat beyond the first and last.
	/// </summary>
	public float GetPathSpeed (float percentage)
	{
		var list = speedList.points;
		if (list.Count == 0) return 0f;
		CameraPathSpeed prev = null;
		foreach (CameraPathSpeed p in list) {
			if (p.percent >= percentage) {
				if (prev == null || p.percent <= prev.percent) return p.speed;
				return Mathf.Lerp(prev.speed, p.speed, (percentage - prev.percent) / (p.percent - prev.percent));
			}
			prev = p;
		}
		return prev.speed;
	}

	/// <summary>
	/// The setting of the last target point at or before percentage; active before the first point
	/// or when the list is off.
	/// </summary>
	public bool IsTargetActive (float percentage)
	{
		bool active = true;
		if (!targetList.listEnabled) return active;
		foreach (CameraPathTarget p in targetList.points) {
			if (p.percent <= percentage) active = p.active;
		}
		return active;
	}
}
