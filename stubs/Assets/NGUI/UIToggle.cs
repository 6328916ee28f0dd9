// Stand-in for NGUI: UIToggle, UIProgressBar and UISlider. They hold their values and notify their onChange lists,
// with UIToggle.current / UIProgressBar.current set to the notifier while it runs.
using System.Collections.Generic;
using UnityEngine;

public partial class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public bool startsActive = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	/// <summary>
	/// Before Start the value is startsActive; Start applies it and notifies onChange.
	/// </summary>
	public bool value {
		get { return mStarted ? mIsActive : startsActive; }
		set { if (!mStarted) startsActive = value; else Set(value); }
	}

	void Start ()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	public void Set (bool state, bool notify = true)
	{
		if (!mStarted) {
			mIsActive = state;
			startsActive = state;
		} else if (mIsActive != state) {
			mIsActive = state;
			if (notify && onChange.Count > 0) {
				UIToggle tog = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = tog;
			}
		}
	}
}

public partial class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	[SerializeField] protected float mValue = 1f;
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>
	/// 0..1, snapped to numberOfSteps when there are more than one.
	/// </summary>
	public float value {
		get {
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	protected void Set (float input, bool notify)
	{
		float val = Mathf.Clamp01(input);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		if (notify && before != value && onChange.Count > 0) {
			UIProgressBar prev = current;
			current = this;
			EventDelegate.Execute(onChange);
			current = prev;
		}
	}
}

public partial class UISlider : UIProgressBar
{
}
