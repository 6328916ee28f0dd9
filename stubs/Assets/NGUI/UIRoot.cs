// Stand-in for NGUI: UIRoot and UICamera, with their static lists of enabled instances.
using System.Collections.Generic;
using UnityEngine;

public partial class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	/// <summary>
	/// The camera that draws this root's widgets: the first camera below it.
	/// </summary>
	public Camera GetCamera ()
	{
		return GetComponentInChildren<Camera>();
	}
}

public partial class UICamera : MonoBehaviour
{
	public static List<UICamera> list = new List<UICamera>();

	/// <summary>
	/// The object that has the controller's (keyboard/gamepad) selection, and the one under the mouse.
	/// </summary>
	public static GameObject selectedObject;
	public static GameObject hoveredObject;

	Camera mCam;

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	void OnEnable () { list.Add(this); }
	void OnDisable () { list.Remove(this); }

	public static bool IsHighlighted (GameObject go)
	{
		return go != null && (selectedObject == go || hoveredObject == go);
	}
}
