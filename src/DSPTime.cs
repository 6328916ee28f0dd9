/*
 * Measures elapsed time on the audio DSP clock. Start sets every baseline, and each unpaused
 * Update returns the gap since the previous Update. While paused, Update returns 0 and adds the
 * paused span to a total that time subtracts.
 */
using UnityEngine;

public class DSPTime {
	private bool bPaused;
	private double mStart;
	private double mPrevious;
	private double mCurrent;
	private double mFrameDelta;
	private double mSubDeltaTime;
	private double mTotalTimePaused;
	private double mLastPausedUpdate;

	public void Start() {
		mPrevious = AudioSettings.dspTime;
		mCurrent = mPrevious;
		mStart = mPrevious;
		mSubDeltaTime = mPrevious;
	}

	public float Update() {
		double now = AudioSettings.dspTime;
		if (!bPaused) {
			mPrevious = mCurrent;
			mCurrent = now;
			mFrameDelta = mCurrent - mPrevious;
			return (float)mFrameDelta;
		}
		// Accumulate the time spent paused
		double pausedDelta = now - mLastPausedUpdate;
		mLastPausedUpdate = now;
		mTotalTimePaused += pausedDelta;
		return 0f;
	}

	/// <summary>
	/// Setting both fields to one point makes the next Update measure only from now. For example,
	/// estimated 0.02 adds 0.02 seconds to that next delta.
	/// </summary>
	public void Recalibrate(double estimated = 0) {
		// Update moves current to previous, so the estimate is taken off current.
		mCurrent = AudioSettings.dspTime - estimated;
		mPrevious = mCurrent;
	}

	public void Pause() {
		mLastPausedUpdate = AudioSettings.dspTime;
		bPaused = true;
	}

	/// <summary>
	/// Recalibrating keeps the paused span out of the next Update's delta.
	/// </summary>
	public void Unpause(double estimated = 0) {
		bPaused = false;
		mLastPausedUpdate = 0d;
		Recalibrate(estimated);
	}

	public bool paused {
		get { return bPaused; }
	}

	public float timeDelta {
		get { return (float)mFrameDelta; }
	}

	public float time {
		get { return (float)(AudioSettings.dspTime - mStart - mTotalTimePaused); }
	}

	/// <summary>
	/// Reading this resets its own baseline, so two reads return the time between them. Pause does
	/// not affect it.
	/// </summary>
	public double timeSubDelta {
		get {
			double now = AudioSettings.dspTime;
			double delta = now - mSubDeltaTime;
			mSubDeltaTime = now;
			return delta;
		}
	}
}
