// Stand-in for Camera Path Animator: CameraPathAnimator. While playing it moves its animation object along the
// CameraPath on the same object, frame by frame, over the path's duration (fixed, in seconds or in beats of the
// Metronome's tempo; else from the speeds), and raises the path's events, its added callbacks and its
// started/looped/finished events as it passes their percentages.
using System.Collections.Generic;
using UnityEngine;

public partial class CameraPathAnimator : MonoBehaviour
{
	public enum animationModes { once, loop }
	public enum orientationModes { none, followpath, followTransform }
	public enum TimeUnit { Seconds, Beats }

	public delegate void AnimationStartedEventHandler();
	public delegate void AnimationFinishedEventHandler();
	public delegate void AnimationLoopedEventHandler();
	public delegate void AnimationCallback(CameraPathAnimator animator, float percentage);

	public event AnimationStartedEventHandler AnimationStartedEvent;
	public event AnimationFinishedEventHandler AnimationFinishedEvent;
	public event AnimationLoopedEventHandler AnimationLoopedEvent;

	public Transform animationObject;
	/// <summary>
	/// Looked at in followTransform mode.
	/// </summary>
	public Transform orientationTarget;
	public animationModes animationMode = animationModes.once;
	public orientationModes orientationMode = orientationModes.followpath;
	public bool playOnStart = true;
	/// <summary>
	/// Units per second when there is no fixed duration and the speed list is off or empty.
	/// </summary>
	public float pathSpeed = 10f;
	public bool useDuration = false;
	public TimeUnit durationUnit = TimeUnit.Seconds;
	/// <summary>
	/// The fixed duration, in durationUnit.
	/// </summary>
	public float rawPathDuration = 10f;
	public float timeScale = 1f;

	bool mPlaying;
	float mPercentage;
	readonly List<KeyValuePair<float, AnimationCallback>> mCallbacks = new List<KeyValuePair<float, AnimationCallback>>();

	public CameraPath cameraPath { get { return GetComponent<CameraPath>(); } }
	public bool isPlaying { get { return mPlaying; } }
	public float percentage { get { return mPercentage; } }
	/// <summary>
	/// Seconds into the path.
	/// </summary>
	public float currentTime { get { return TimeBetween(0f, mPercentage); } }

	/// <summary>
	/// The fixed duration in seconds; a beat lasts the Metronome's timePerBeat (110 bpm without one).
	/// </summary>
	public float fixedPathDuration {
		get {
			if (durationUnit == TimeUnit.Seconds) return rawPathDuration;
			Metronome m = Metronome.Instance;
			float secondsPerBeat = m != null && m.timePerBeat > 0f ? m.timePerBeat : 60f / 110f;
			return rawPathDuration * secondsPerBeat;
		}
	}

	bool useSpeedList { get { CameraPath p = cameraPath; return p.speedList.listEnabled && p.speedList.numberOfPoints > 0; } }

	float SpeedAt (float pct) { return Mathf.Max(useSpeedList ? cameraPath.GetPathSpeed(pct) : pathSpeed, 0.0001f); }

	/// <summary>
	/// Seconds from percentage a to b.
	/// </summary>
	float TimeBetween (float a, float b)
	{
		if (useDuration) return (b - a) * fixedPathDuration;
		float length = cameraPath.pathLength;
		if (!useSpeedList) return (b - a) * length / Mathf.Max(pathSpeed, 0.0001f);
		const int steps = 100;
		float t = 0f, step = (b - a) / steps;
		for (int i = 0; i < steps; ++i) t += step * length / SpeedAt(a + (i + 0.5f) * step);
		return t;
	}

	public float GetPathDuration () { return TimeBetween(0f, 1f); }
	public float GetTimeRemaining () { return TimeBetween(mPercentage, 1f); }

	public Quaternion GetAnimatedOrientation (float percent, bool ignoreNormalisation)
	{
		CameraPath path = cameraPath;
		if (orientationMode == orientationModes.followTransform && orientationTarget != null) {
			Vector3 d = orientationTarget.position - path.GetPathPosition(percent);
			if (d.sqrMagnitude > 0f) return Quaternion.LookRotation(d);
		}
		if (orientationMode == orientationModes.none && animationObject != null) return animationObject.rotation;
		return Quaternion.LookRotation(path.GetPathDirection(percent));
	}

	/// <summary>
	/// Calls back once, when the animation passes percent.
	/// </summary>
	public void AddCallback (float percent, AnimationCallback callback)
	{
		mCallbacks.Add(new KeyValuePair<float, AnimationCallback>(percent, callback));
	}

	/// <summary>
	/// Starts from the beginning (raising AnimationStartedEvent) unless stopped part way.
	/// </summary>
	public void Play ()
	{
		if (mPlaying) return;
		if (mPercentage >= 1f) mPercentage = 0f;
		mPlaying = true;
		if (mPercentage == 0f) {
			UpdateAnimationObject();
			if (AnimationStartedEvent != null) AnimationStartedEvent();
			Pass(-1f, 0f);
		}
	}

	public void Stop ()
	{
		mPlaying = false;
		mPercentage = 0f;
	}

	public static CameraPathAnimator FindActiveAnimatorForObject (Transform t)
	{
		foreach (CameraPathAnimator a in FindObjectsOfType<CameraPathAnimator>()) {
			if (a.mPlaying && a.animationObject == t) return a;
		}
		return null;
	}

	public static CameraPathAnimator FindAnyAnimatorForObject (Transform t)
	{
		CameraPathAnimator found = FindActiveAnimatorForObject(t);
		if (found != null) return found;
		foreach (CameraPathAnimator a in FindObjectsOfType<CameraPathAnimator>()) {
			if (a.animationObject == t) return a;
		}
		return null;
	}

	void Start ()
	{
		if (playOnStart) Play();
	}

	void Update ()
	{
		if (!mPlaying) return;
		float dt = Time.deltaTime * timeScale;
		float prev = mPercentage;
		float next = prev + (useDuration ? dt / Mathf.Max(fixedPathDuration, 0.0001f)
			: dt * SpeedAt(prev) / Mathf.Max(cameraPath.pathLength, 0.0001f));
		if (next < 1f) {
			mPercentage = next;
			UpdateAnimationObject();
			Pass(prev, next);
			return;
		}
		if (animationMode == animationModes.loop) {
			mPercentage = next - Mathf.Floor(next);
			UpdateAnimationObject();
			Pass(prev, 1f);
			if (AnimationLoopedEvent != null) AnimationLoopedEvent();
			if (mPlaying) Pass(-1f, mPercentage);
			return;
		}
		mPercentage = 1f;
		mPlaying = false;
		UpdateAnimationObject();
		Pass(prev, 1f);
		if (AnimationFinishedEvent != null) AnimationFinishedEvent();
	}

	void UpdateAnimationObject ()
	{
		if (animationObject == null) return;
		animationObject.position = cameraPath.GetPathPosition(mPercentage);
		animationObject.rotation = GetAnimatedOrientation(mPercentage, false);
	}

	/// <summary>
	/// Raises the events and callbacks in (from, to].
	/// </summary>
	void Pass (float from, float to)
	{
		CameraPathEventList events = cameraPath.eventList;
		if (events.listEnabled) {
			for (int i = 0; i < events.numberOfPoints; ++i) {
				CameraPathEvent e = events[i];
				if (e.percent > from && e.percent <= to && e.target != null) {
					e.target.SendMessage(e.methodName, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		for (int i = 0; i < mCallbacks.Count; ) {
			KeyValuePair<float, AnimationCallback> cb = mCallbacks[i];
			if (cb.Key > from && cb.Key <= to) {
				mCallbacks.RemoveAt(i);
				cb.Value(this, cb.Key);
			} else {
				++i;
			}
		}
	}
}
