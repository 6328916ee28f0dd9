// Stand-in for Unity: Time. The clock is the host's: PlayerLoop.Frame advances it by PlayerLoop.deltaTime
// (scaled by timeScale, capped by maximumDeltaTime); realtimeSinceStartup follows the frames too.
namespace UnityEngine
{
    public sealed partial class Time
    {
        internal static float sTime, sDeltaTime, sUnscaledTime, sUnscaledDeltaTime, sFixedTime, sRealtime;
        internal static bool sInFixedStep;
        internal static int sFrameCount;
        static float sTimeScale = 1f, sFixedDeltaTime = 0.02f, sMaximumDeltaTime = 1f / 3f;

        public static float time { get { return sInFixedStep ? sFixedTime : sTime; } }
        public static float deltaTime { get { return sInFixedStep ? sFixedDeltaTime : sDeltaTime; } }
        public static float unscaledTime { get { return sUnscaledTime; } }
        public static float unscaledDeltaTime { get { return sUnscaledDeltaTime; } }
        public static float fixedTime { get { return sFixedTime; } }
        public static float fixedDeltaTime { get { return sFixedDeltaTime; } set { sFixedDeltaTime = value; } }
        public static float maximumDeltaTime { get { return sMaximumDeltaTime; } set { sMaximumDeltaTime = value; } }
        public static float timeScale { get { return sTimeScale; } set { sTimeScale = value; } }
        public static float realtimeSinceStartup { get { return sRealtime; } }
        public static int frameCount { get { return sFrameCount; } }

        internal static void Reset()
        {
            sTime = sDeltaTime = sUnscaledTime = sUnscaledDeltaTime = sFixedTime = sRealtime = 0f;
            sFrameCount = 0;
            sInFixedStep = false;
            sTimeScale = 1f; sFixedDeltaTime = 0.02f; sMaximumDeltaTime = 1f / 3f;
        }

        internal static void BeginFrame(float dt)
        {
            sUnscaledDeltaTime = dt;
            sDeltaTime = Mathf.Min(dt, sMaximumDeltaTime) * sTimeScale;
        }

        internal static void EndFrame()
        {
            sTime += sDeltaTime;
            sUnscaledTime += sUnscaledDeltaTime;
            sRealtime += sUnscaledDeltaTime;
            sFrameCount++;
        }
    }
}
