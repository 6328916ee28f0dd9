// Stand-in for Unity: the player's own loop, which Unity runs inside itself — the host's API. Frame() runs one
// frame in Unity's order: Start for components not yet started, FixedUpdate steps, Update, coroutines, LateUpdate,
// end-of-frame coroutines, pending destroys, pending level activation, then the clock advances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "Player");
        public static bool isEditor, isDebugBuild;
        public static float deltaTime = 1f / 60f;
        public static bool quitRequested;   // set by Application.Quit; the host stops running frames

        internal static readonly List<Behaviour> sBehaviours = new List<Behaviour>();
        internal static readonly List<LevelLoad> sLoads = new List<LevelLoad>();
        static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        static readonly List<string> sLevelNames = new List<string>();
        internal static int sFrame;
        internal static bool sInEndOfFrame;
        internal static bool sInFrame;
        static bool sQuitSent;

        internal sealed class LevelLoad : AsyncOperation
        {
            internal string name;
            internal bool immediate;
            internal int readyFrame;
        }

        // Destroys every object at once (OnDisable/OnDestroy are sent), and clears scenes, input, time,
        // the PlayerPrefs cache, the loaded level, loaded assets; isEditor, isDebugBuild and deltaTime go back
        // to their defaults (persistentDataPath is kept).
        public static void Reset()
        {
            foreach (GameObject go in GameObject.sScene.ToArray())
                if (go.transform.parent == null) Object.DestroyNow(go);
            GameObject.sScene.Clear();
            sBehaviours.Clear();
            Coroutine.sAll.Clear();
            Object.sPendingDestroys.Clear();
            sLoads.Clear(); sScenes.Clear(); sLevelNames.Clear();
            foreach (AssetBundle b in AssetBundle.sLoaded.ToArray()) b.Unload(true);
            Resources.ClearCache();
            Input.Reset();
            Time.Reset();
            PlayerPrefs.ClearCache();
            Application.sLoadedLevel = 0; Application.sLoadedLevelName = "";
            quitRequested = sQuitSent = false;
            isEditor = isDebugBuild = false;
            deltaTime = 1f / 60f;
            sFrame = 0;
        }

        public static void RegisterScene(string levelName, Action build)
        {
            sScenes[levelName] = build;
            LevelIndex(levelName);
        }

        static int LevelIndex(string name)
        {
            int i = sLevelNames.IndexOf(name);
            if (i < 0) { sLevelNames.Add(name); i = sLevelNames.Count - 1; }
            return i;
        }

        public static void PressKey(KeyCode key) { Input.Queue(key, true); }
        public static void ReleaseKey(KeyCode key) { Input.Queue(key, false); }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }
        public static void RunSeconds(float seconds) { Frames((int)Math.Ceiling(seconds / deltaTime - 1e-4)); }

        public static void Frame()
        {
            if (sInFrame) throw new InvalidOperationException("PlayerLoop.Frame called from inside a frame");
            sInFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                Input.BeginFrame();
                sBehaviours.RemoveAll(b => b.mDestroyed);
                RunStarts();
                float end = Time.sTime + Time.sDeltaTime;
                for (int steps = 0; Time.sFixedTime + Time.fixedDeltaTime <= end + 1e-6f && steps < 100; steps++)
                {
                    Time.sFixedTime += Time.fixedDeltaTime;
                    Time.sInFixedStep = true;
                    try { Dispatch("FixedUpdate"); } finally { Time.sInFixedStep = false; }
                }
                Dispatch("Update");
                Coroutine.Run(false);
                Dispatch("LateUpdate");
                sInEndOfFrame = true;
                try { Coroutine.Run(true); } finally { sInEndOfFrame = false; }
                RunDestroys();
                RunLevelLoads();
                if (quitRequested) SendQuit();
                Time.EndFrame();
                sFrame++;
            }
            finally { sInFrame = false; }
        }

        // OnApplicationQuit to every active script, once; PlayerPrefs are written as Unity writes them on quitting.
        internal static void SendQuit()
        {
            if (sQuitSent) return;
            sQuitSent = true;
            foreach (Behaviour b in sBehaviours.ToArray())
                if (!b.mDestroyed && b.gameObject.liveActive) Messages.Send(b, "OnApplicationQuit");
            if (PlayerPrefs.loaded) PlayerPrefs.Save();
        }

        static bool Runs(Behaviour b) { return !b.mDestroyed && b.mEnabled && b.gameObject.liveActive; }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                bool any = false;
                foreach (Behaviour b in sBehaviours.ToArray())
                {
                    if (b.mStarted || !b.mAwoken || !Runs(b)) continue;
                    b.mStarted = any = true;
                    if (Messages.Call(b, "Start", null, false, out object r) && r is IEnumerator e && b is MonoBehaviour mb)
                        mb.StartCoroutine(e);
                }
                if (!any) break;
            }
        }

        static void Dispatch(string message)
        {
            foreach (Behaviour b in sBehaviours.ToArray())
                if (b.mStarted && Runs(b)) Messages.Send(b, message);
        }

        static void RunDestroys()
        {
            List<Object.PendingDestroy> pending = Object.sPendingDestroys;
            for (int pass = 0; pass < 16 && pending.Count > 0; pass++)
            {
                var due = pending.FindAll(p => p.time <= Time.sTime + 1e-5f);
                if (due.Count == 0) break;
                pending.RemoveAll(p => p.time <= Time.sTime + 1e-5f);
                foreach (var p in due) Object.DestroyNow(p.obj);
            }
        }

        internal static AsyncOperation QueueLevel(string name, bool immediate)
        {
            var op = new LevelLoad { name = name, immediate = immediate };
            sLoads.Add(op);
            return op;
        }

        // The first queued load reaches 0.9 on the frame it was asked for; it is activated on a later frame
        // once allowSceneActivation is true (Application.LoadLevel: on the same frame).
        static void RunLevelLoads()
        {
            if (sLoads.Count == 0) return;
            LevelLoad op = sLoads[0];
            if (op.mProgress < 0.9f) { op.mProgress = 0.9f; op.readyFrame = sFrame; if (!op.immediate) return; }
            if (!op.allowSceneActivation || (!op.immediate && sFrame <= op.readyFrame)) return;
            sLoads.RemoveAt(0);
            foreach (GameObject go in GameObject.sScene.ToArray())
                if (go.transform.parent == null && !go.mDontDestroy && !go.mDestroyed) Object.DestroyNow(go);
            int level = LevelIndex(op.name);
            Application.sLoadedLevel = level;
            Application.sLoadedLevelName = op.name;
            if (sScenes.TryGetValue(op.name, out Action build))
            {
                try { build(); } catch (Exception e) { Debug.LogException(e); }
            }
            foreach (Behaviour b in sBehaviours.ToArray())
                if (!b.mDestroyed && b.gameObject.liveActive && b is MonoBehaviour) Messages.Send(b, "OnLevelWasLoaded", level);
            op.mProgress = 1f;
            op.mIsDone = true;
        }
    }
}
