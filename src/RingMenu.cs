using UnityEngine;
using System.Collections.Generic;
using atrophy;

/// <summary>
/// A ring of level or memory icons, placed evenly around the ring's local y axis, icon i at
/// -i * 360 / numIcons degrees from the front. The ring turns so the selected icon comes to the front. Left and right on the
/// gamepad or the arrow keys move the selection; the camera menu uses Next.
/// </summary>
public class RingMenu : MonoBehaviour {
	public delegate void Callback (RingMenu menu);

	public event Callback OnActivate;
	public event Callback OnSelectionChanged;

	public List<GameObject> icons = new List<GameObject>();
	/// <summary>
	/// How fast the ring turns toward the selection; each second closes about this share of the gap.
	/// </summary>
	public float turnSpeed = 6f;

	int mSelectedIndex;
	// Sized on first use: MainMenu sets locks on rings that are inactive and not yet awake.
	bool[] mLocked;

	public int selectedIndex { get { return mSelectedIndex; } }
	public int numIcons { get { return icons.Count; } }
	public GameObject selectedIcon { get { return (mSelectedIndex < icons.Count) ? icons[mSelectedIndex] : null; } }

	bool allowInput {
		get {
			return isActiveAndEnabled
				&& InputManager.CanReceiveInput(this)
				&& !GameManager.Instance.isLoadingScene
				&& !HudManager.Instance.transition.visible;
		}
	}

	void OnEnable () {
		Gamepad.OnButtonDown += OnButtonDown;
	}

	void OnDisable () {
		Gamepad.OnButtonDown -= OnButtonDown;
	}

	Quaternion GetTargetRotation () {
		if (icons.Count == 0) {
			return Quaternion.identity;
		}
		return Quaternion.Euler(0f, mSelectedIndex * 360f / icons.Count, 0f);
	}

	void Update () {
		transform.localRotation = Quaternion.Slerp(transform.localRotation, GetTargetRotation(), Mathf.Clamp01(turnSpeed * Time.deltaTime));
		if (!allowInput) {
			return;
		}
		if (Input.GetKeyDown(KeyCode.RightArrow)) {
			Next();
		} else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
			Previous();
		}
	}

	void OnButtonDown (Gamepad gamepad, int buttonIndex, uint alias) {
		if (!allowInput || !InputManager.CanReceiveInput(gamepad)) {
			return;
		}
		if (GameInput.IsMenuRight(alias)) {
			Next();
		} else if (GameInput.IsMenuLeft(alias)) {
			Previous();
		}
	}

	public bool IsLocked (int index) {
		return mLocked != null && index >= 0 && index < mLocked.Length && mLocked[index];
	}

	public void SetLocked (int index, bool locked) {
		if (mLocked == null || mLocked.Length != icons.Count) {
			System.Array.Resize(ref mLocked, icons.Count);
		}
		mLocked[index] = locked;
	}

	/// <summary>
	/// Out-of-range indices are clamped, e.g. the -1 level index of a debug start selects icon 0.
	/// immediate snaps the ring instead of turning it. Listeners hear only real changes.
	/// </summary>
	public void SetSelected (int index, bool immediate) {
		index = Mathf.Clamp(index, 0, Mathf.Max(0, icons.Count - 1));
		bool changed = index != mSelectedIndex;
		mSelectedIndex = index;
		if (immediate) {
			transform.localRotation = GetTargetRotation();
		}
		if (changed && OnSelectionChanged != null) {
			OnSelectionChanged(this);
		}
	}

	/// <summary>
	/// Wraps from the last icon to the first.
	/// </summary>
	public void Next () {
		if (icons.Count == 0) {
			return;
		}
		SetSelected((mSelectedIndex + 1) % icons.Count, false);
		GUISFXManager.Instance.PlayNextSwish();
	}

	void Previous () {
		if (icons.Count == 0) {
			return;
		}
		SetSelected((mSelectedIndex + icons.Count - 1) % icons.Count, false);
		GUISFXManager.Instance.PlayNextSwish();
	}

	public void HeyIActivatedTheThing () {
		if (OnActivate != null) {
			OnActivate(this);
		}
	}
}
