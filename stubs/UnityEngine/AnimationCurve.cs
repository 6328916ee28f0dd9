// Stand-in for Unity's maths types: AnimationCurve (cubic Hermite between keys, clamped outside them) and Keyframe.
using System;

namespace UnityEngine
{
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public sealed partial class AnimationCurve
    {
        Keyframe[] mKeys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])mKeys.Clone(); }
            set { mKeys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(mKeys, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length { get { return mKeys.Length; } }

        public float Evaluate(float time)
        {
            int n = mKeys.Length;
            if (n == 0) return 0f;
            // This stub has no preWrapMode or postWrapMode, so outside the keys it always clamps;
            // Unity's curves can also loop or ping-pong there.
            if (time <= mKeys[0].time) return mKeys[0].value;
            if (time >= mKeys[n - 1].time) return mKeys[n - 1].value;
            int i = 1;
            while (mKeys[i].time < time) i++;
            Keyframe k0 = mKeys[i - 1], k1 = mKeys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * dt * k0.outTangent + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
    }
}
