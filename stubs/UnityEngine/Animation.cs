// Stand-in for Unity: legacy Animation (with AnimationState, AnimationClip) and Animator. Plain: they hold which
// clip or state plays and at what speed; nothing is animated.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        public float length { get { return m_Length; } }
    }

    public sealed partial class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public float time { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
    }

    public sealed partial class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        List<AnimationState> mStates;

        // One state per clip, named after the clip, made on first use.
        List<AnimationState> States
        {
            get
            {
                if (mStates == null)
                {
                    mStates = new List<AnimationState>();
                    foreach (AnimationClip c in m_Animations) if (c != null) AddClip(c, c.name);
                    if (m_Animation != null && this[m_Animation.name] == null) AddClip(m_Animation, m_Animation.name);
                }
                return mStates;
            }
        }

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

        public AnimationState this[string name] { get { return States.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            List<AnimationState> states = States;
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { clip = clip, name = newName });
        }

        public int GetClipCount() { return States.Count; }

        public bool isPlaying { get { return States.Exists(s => s.enabled); } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return m_Animation != null && Play(m_Animation.name); }

        // As Unity's default PlayMode.StopSameLayer: the named state starts from 0, the others stop.
        public bool Play(string animation)
        {
            AnimationState st = this[animation];
            if (st == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState s in States) if (s != st) { s.enabled = false; s.weight = 0f; }
            st.enabled = true; st.weight = 1f; st.time = 0f;
            return true;
        }

        /// <summary>
        /// Switches at once, with no fade; Unity blends from the playing states to this one over a
        /// fade time of 0.3 seconds by default.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }

        public void Stop() { foreach (AnimationState s in States) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0f; } }

        public IEnumerator GetEnumerator() { return States.ToArray().GetEnumerator(); }
    }

    // Plain: holds the speed; playing a state animates nothing.
    public sealed partial class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
    }
}
