// Stand-in for Unity: AudioClip, AudioSource, AudioSettings, AudioListener, AudioLowPassFilter. Nothing is heard;
// clips hold real sample data, and a source's play state and time follow AudioSettings.dspTime, which is the
// engine's unscaled running time and so advances with the frames.
using System;

namespace UnityEngine
{
    public sealed partial class AudioClip : Object
    {
        [SerializeField] int m_Samples;
        [SerializeField] int m_Channels = 1;
        [SerializeField] int m_Frequency = 44100;
        float[] mData;   // interleaved; made on the first SetData (silent until then)

        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            c.m_Samples = lengthSamples;
            c.m_Channels = channels;
            c.m_Frequency = frequency;
            return c;
        }

        // offsetSamples counts sample frames, as Unity; reading or writing past the end wraps to the start.
        public bool GetData(float[] data, int offsetSamples)
        {
            int total = m_Samples * m_Channels;
            if (total <= 0) return false;
            if (mData == null) { Array.Clear(data, 0, data.Length); return true; }
            int pos = ((offsetSamples * m_Channels) % total + total) % total;
            for (int i = 0; i < data.Length; i++) { data[i] = mData[pos]; if (++pos == total) pos = 0; }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int total = m_Samples * m_Channels;
            if (total <= 0) return false;
            if (mData == null) mData = new float[total];
            int pos = ((offsetSamples * m_Channels) % total + total) % total;
            for (int i = 0; i < data.Length; i++) { mData[pos] = data[i]; if (++pos == total) pos = 0; }
            return true;
        }
    }

    public sealed partial class AudioSettings
    {
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public sealed partial class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop;
        [SerializeField] bool m_Mute;
        bool mPlaying, mPaused;
        double mStart;   // dspTime at which clip time 0 plays (later than now while scheduled)
        float mTime;     // the time while stopped or paused

        static double Now { get { return AudioSettings.dspTime; } }

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool mute { get { return m_Mute; } set { m_Mute = value; } }
        public float pitch { get { return m_Pitch; } set { Rebase(() => m_Pitch = value); } }
        public bool loop { get { return m_Loop; } set { Rebase(() => m_Loop = value); } }

        public AudioClip clip
        {
            get { return m_audioClip; }
            set { if (value != m_audioClip) { Stop(); m_audioClip = value; } }
        }

        float ClipLength { get { return m_audioClip != null ? m_audioClip.length : 0f; } }

        // Ends a non-looping clip that has run out.
        void Advance()
        {
            if (!mPlaying || mPaused || m_Loop) return;
            if ((Now - mStart) * m_Pitch >= ClipLength) { mPlaying = false; mTime = 0f; }
        }

        // Keeps the current time while a setting that the time depends on changes.
        void Rebase(Action change)
        {
            bool running = isPlaying && Now >= mStart;
            float t = time;
            change();
            if (running) mStart = Now - t / m_Pitch;
        }

        public bool isPlaying { get { Advance(); return mPlaying && !mPaused; } }

        public float time
        {
            get
            {
                Advance();
                if (!mPlaying || mPaused) return mTime;
                double t = (Now - mStart) * m_Pitch;
                if (t <= 0) return 0f;
                float len = ClipLength;
                return (float)(m_Loop && len > 0f ? t % len : t);
            }
            set
            {
                Advance();
                mTime = Mathf.Max(0f, value);
                if (mPlaying && !mPaused) mStart = Now - mTime / m_Pitch;
            }
        }

        public int timeSamples
        {
            get { return m_audioClip != null ? (int)(time * m_audioClip.frequency) : 0; }
            set { if (m_audioClip != null) time = (float)value / m_audioClip.frequency; }
        }

        // A paused source resumes; a playing one restarts; a stopped one starts at the time set on it.
        public void Play()
        {
            if (mPaused) { UnPause(); return; }
            if (m_audioClip == null) return;
            float start = isPlaying ? 0f : mTime;
            mPlaying = true;
            mStart = Now - start / m_Pitch;
        }

        public void PlayScheduled(double time)
        {
            if (m_audioClip == null) return;
            mPlaying = true; mPaused = false; mTime = 0f;
            mStart = time;
        }

        public void PlayDelayed(float delay) { PlayScheduled(Now + delay); }

        public void Pause()
        {
            if (!isPlaying) return;
            mTime = time;
            mPaused = true;
        }

        public void UnPause()
        {
            if (!mPaused) return;
            mPaused = false;
            mStart = Now - mTime / m_Pitch;
        }

        public void Stop() { mPlaying = false; mPaused = false; mTime = 0f; }

        // Plays nothing.
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public sealed partial class AudioListener : Behaviour { }

    public sealed partial class AudioLowPassFilter : Behaviour { }
}
