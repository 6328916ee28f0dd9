/*
 * Counts a value up from zero to a duration, clamped there, and turns that progress into
 * quarter-cosine curves for fading sources out or in.
 */
using UnityEngine;

public class FadeTimer {
	private float mDuration;
	private float mValue;

	public FadeTimer(float dur) {
		mValue = 0f;
		mDuration = dur;
	}

	public FadeTimer() {
		mValue = 0f;
		mDuration = 0f;
	}

	public float duration {
		get { return mDuration; }
		set { mDuration = value; }
	}

	public float time {
		get { return mValue; }
	}

	public float timeLeft {
		get { return mDuration - mValue; }
	}

	// Equal-power fade out
	public float fade {
		get {
			// A zero duration counts as finished, so fade gives cos(pi/2), about 0.
			float progress = mDuration != 0f ? mValue / mDuration : 1f;
			float quarterTurn = Mathf.PI / 2f;
			return Mathf.Cos(progress * quarterTurn);
		}
	}

	// Equal-power fade in
	public float gain {
		get {
			// Halfway, fade and gain are both about 0.707, and their squares always sum to 1.
			float progress = mDuration != 0f ? 1f - mValue / mDuration : 0f;
			float quarterTurn = Mathf.PI / 2f;
			return Mathf.Cos(progress * quarterTurn);
		}
	}

	public void start(float time) {
		mValue = 0f;
		mDuration = time;
		update(0f);
	}

	public void start() {
		mValue = 0f;
		update(0f);
	}

	public bool ding {
		// Exact equality works because update clamps the value onto the duration.
		get { return mDuration == mValue; }
	}

	// Advances the timer and returns the time that overshot the duration
	public float update(float dt) {
		// Duration 2, value 1.5 and dt 1 give value 2 and return 0.5.
		mValue += dt;
		float overshoot = 0f;
		if (mValue > mDuration) {
			overshoot = mValue - mDuration;
			mValue = mDuration;
		}
		return overshoot;
	}
}
