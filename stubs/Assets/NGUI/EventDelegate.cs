// Stand-in for NGUI: EventDelegate, the inspector-wired callback list that widgets notify (onChange, onFinished).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public partial class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	public bool oneShot = false;
	Callback mCachedCallback;

	public EventDelegate () { }
	public EventDelegate (Callback call) { mCachedCallback = call; }
	public EventDelegate (MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCachedCallback = null; } }
	public string methodName { get { return mMethodName; } set { mMethodName = value; mCachedCallback = null; } }

	/// <summary>
	/// Calls the delegate, or the named parameterless method on the target; a destroyed or missing
	/// target calls nothing.
	/// </summary>
	public bool Execute ()
	{
		if (mCachedCallback == null) {
			if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
			// Only parameterless methods bind here, unlike NGUI, which also binds methods that
			// take parameters.
			MethodInfo m = mTarget.GetType().GetMethod(mMethodName,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
			if (m == null) {
				Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
				return false;
			}
			mCachedCallback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), mTarget, m);
		}
		mCachedCallback();
		return true;
	}

	public static void Execute (List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			if (del == null) { ++i; continue; }
			del.Execute();
			if (i >= list.Count) break;
			if (list[i] != del) continue;
			if (del.oneShot) list.RemoveAt(i);
			else ++i;
		}
	}

	public static EventDelegate Add (List<EventDelegate> list, Callback callback, bool oneShot = false)
	{
		// The stub always appends, even when an equal callback is already listed, and a null list
		// throws. NGUI returns the existing entry in the first case and warns and returns null in
		// the second.
		var del = new EventDelegate(callback);
		del.oneShot = oneShot;
		list.Add(del);
		return del;
	}
}
