// Stand-in for Unity: coroutines and what they yield — null (next frame), WaitForSeconds (scaled time),
// WaitForEndOfFrame, a Coroutine, a nested IEnumerator (run at once), and any object with `keepWaiting` or
// `isDone` (AsyncOperation, AssetBundleRequest, WWW) waited for until done. StartCoroutine runs to the first yield.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed partial class WaitForEndOfFrame : YieldInstruction { }

    public partial class AsyncOperation : YieldInstruction
    {
        internal bool mIsDone;
        internal float mProgress;
        public bool isDone { get { return IsDone(); } }
        internal virtual bool IsDone() { return mIsDone; }
        public float progress { get { return mProgress; } }
        public int priority { get; set; }
        /// <summary>
        /// Nothing in this stub reads this value. In Unity, setting it to false holds a scene load
        /// at progress 0.9, with isDone staying false, until it is set back to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Poll }

        internal static readonly List<Coroutine> sAll = new List<Coroutine>();
        internal MonoBehaviour mOwner;
        internal IEnumerator mRoot;
        readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        internal bool mDone;
        Wait mWait;
        object mOn;
        int mFrame;
        float mUntil;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { mOwner = owner, mRoot = routine };
            c.mStack.Push(routine);
            sAll.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in sAll) if (c.mOwner == (object)owner && which(c)) c.mDone = true;
        }

        void Step()
        {
            while (!mDone)
            {
                IEnumerator e = mStack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, mOwner); mDone = true; return; }
                if (mDone) return;
                if (!more)
                {
                    mStack.Pop();
                    if (mStack.Count == 0) mDone = true;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested) { mStack.Push(nested); continue; }
                mOn = y;
                mFrame = PlayerLoop.sFrame;
                if (y is WaitForSeconds w) { mWait = Wait.Seconds; mUntil = Time.time + w.m_Seconds; }
                else if (y is WaitForEndOfFrame) { mWait = Wait.EndOfFrame; if (PlayerLoop.sInEndOfFrame) mFrame++; }
                else if (y is Coroutine) mWait = Wait.Routine;
                else mWait = y != null && PollProperty(y.GetType()) != null ? Wait.Poll : Wait.NextFrame;
                return;
            }
        }

        bool Ready(bool endOfFrame)
        {
            if (endOfFrame != (mWait == Wait.EndOfFrame)) return false;
            int frame = PlayerLoop.sFrame;
            switch (mWait)
            {
                case Wait.NextFrame: return frame > mFrame;
                case Wait.Seconds: return frame > mFrame && Time.time >= mUntil - 1e-5f;
                case Wait.EndOfFrame: return frame >= mFrame;
                case Wait.Routine: return ((Coroutine)mOn).mDone;
                default:
                    if (frame <= mFrame) return false;
                    PropertyInfo p = PollProperty(mOn.GetType());
                    bool v = (bool)p.GetValue(mOn);
                    return p.Name == "keepWaiting" ? !v : v;
            }
        }

        static readonly Dictionary<Type, PropertyInfo> sPoll = new Dictionary<Type, PropertyInfo>();
        static PropertyInfo PollProperty(Type t)
        {
            if (!sPoll.TryGetValue(t, out PropertyInfo p))
            {
                p = t.GetProperty("keepWaiting", typeof(bool)) ?? t.GetProperty("isDone", typeof(bool));
                sPoll[t] = p;
            }
            return p;
        }

        // One coroutine phase of the frame: resumes those whose wait is over (their owner still alive and active).
        internal static void Run(bool endOfFrame)
        {
            foreach (Coroutine c in sAll.ToArray())
            {
                if (c.mDone) continue;
                if (!c.mOwner || !c.mOwner.gameObject.liveActive) { c.mDone = true; continue; }
                bool ready;
                try { ready = c.Ready(endOfFrame); }
                catch (Exception ex) { Debug.LogException(ex, c.mOwner); c.mDone = true; continue; }
                if (ready) c.Step();
            }
            sAll.RemoveAll(c => c.mDone);
        }
    }
}
