using System;
using UnityEngine;
using Xunit;

// The game's audio-analysis plugin (native/) through its wrappers, in the chain MusicAnalyzer.Analyze runs.
public class NativeAudioTests
{
    public NativeAudioTests() { fft.init(); }

    static float[] Tone(int n, double hz, int rate)
    {
        var s = new float[n];
        for (int i = 0; i < n; i++) s[i] = (float)Math.Sin(2 * Math.PI * hz * i / rate);
        return s;
    }

    // The runtime moves managed arrays between calls: nothing the plugin hands back may point into one.
    static void Compact() { GC.Collect(2, GCCollectionMode.Forced, true, true); }

    static int PeakBin(ComplexArray a)
    {
        int peak = 1;
        for (int k = 1; k < a.len; k++) if (a[k].r > a[peak].r) peak = k;
        return peak;
    }

    // The analyzer's steps: window + 4k transform into its raw memory, magnitudes into its spectra memory.
    static Spectra Analyze(float[] samples, Envelope env, int n)
    {
        RawSpectra raw = n == 4096 ? fft.mono4k(samples, new Complex[n], env) : fft.mono16k(samples, new Complex[n], env);
        Compact();
        Spectra sp = Spectra.Create(new Complex[n / 2], raw);
        raw.Dispose();
        Compact();
        return sp;
    }

    [Fact]
    public void ToneLandsInItsBinForBothSizes()
    {
        using (Envelope env = Envelope.CreateHamming(4096))
        using (Spectra sp = Analyze(Tone(4096, 300 * 44100.0 / 4096, 44100), env, 4096))
        {
            Assert.Equal(2048, sp.len);
            Assert.Equal(300, PeakBin(sp.spectra));
        }
        using (Envelope env = Envelope.CreateHamming16k())
        using (Spectra sp = Analyze(Tone(16384, 1234 * 48000.0 / 16384, 48000), env, 16384))
            Assert.Equal(1234, PeakBin(sp.spectra));
    }

    [Fact]
    public void StereoSpectraSplitsTheChannels()
    {
        using (Envelope env = Envelope.CreateHamming4k())
        {
            RawStereoSpectra raw = fft.stereo4k(Tone(4096, 50 * 44100.0 / 4096, 44100), Tone(4096, 700 * 44100.0 / 4096, 44100), null, env);
            StereoSpectra st = StereoSpectra.Create(raw);
            Assert.Equal(50, PeakBin(st.left.spectra));
            Assert.Equal(700, PeakBin(st.right.spectra));
            st.Dispose();
        }
    }

    [Fact]
    public void BandProcessPutsAToneOnItsNoteAndOctave()
    {
        using (Envelope env = Envelope.CreateHamming(4096))
        using (Spectra sp = Analyze(Tone(4096, 523.25, 44100), env, 4096))
        {
            float time = ChromaticSpectra.time(4096, 44100);
            using (ChromaticSpectra chrom = ChromaticSpectra.Create_BandProcess(sp, time))
            {
                Assert.Equal(MusicBand.kC5, MusicBand.kA3 + chrom.peak);
                int band = 0;
                for (int i = 1; i < chrom.bands.len; i++) if (chrom.bands[i] > chrom.bands[band]) band = i;
                Assert.Equal(MusicBand.kOctave5, (MusicBand)band);
                Assert.Equal(523.25f, chrom.frequencies[chrom.peak], 0.01f);
                try
                {
                    chrom.A5 = 415.3f; // a semitone flat: the same tone reads one note higher
                    using (ChromaticSpectra flat = ChromaticSpectra.Create_BandProcess(sp, time))
                        Assert.Equal(MusicBand.kC5Sharp, MusicBand.kA3 + flat.peak);
                }
                finally { chrom.A5 = 440f; }
            }
        }
    }

    // The segment overloads transform the samples from their start: a tone only in the second half is found there.
    [Fact]
    public void SegmentOverloadsTransformTheirSegment()
    {
        float[] tone = Tone(4096, 300 * 44100.0 / 4096, 44100);
        float[] mono = new float[8192], interleaved = new float[16384];
        for (int i = 0; i < 4096; i++) mono[4096 + i] = interleaved[2 * (4096 + i)] = interleaved[2 * (4096 + i) + 1] = tone[i];
        using (Envelope env = Envelope.CreateHamming4k())
        {
            RawSpectra raw = fft.mono4k(mono, 4096, 4096, null, env);
            using (Spectra sp = Spectra.Create(raw)) Assert.Equal(300, PeakBin(sp.spectra));
            raw.Dispose();
            StereoSpectra st = StereoSpectra.Create(fft.stereo4k(interleaved, 4096, 4096, null, env));
            Assert.Equal(300, PeakBin(st.left.spectra));
            st.Dispose();
        }
    }

    // A sharp named without an octave is the note across octaves, as a bare letter is.
    [Fact]
    public void SharpWithoutOctaveParsesAsTheGeneralNote()
    {
        Assert.Equal(MusicBand.kASharp, MusicBand.kInvalid.FromInputString("ASharp"));
        Assert.Equal(MusicBand.kG3Sharp, MusicBand.kInvalid.FromInputString("g3Sharp"));
    }

    // A steady tone fed to the beat tracker: from the second frame its mean is the tone's level, and nothing beats.
    [Fact]
    public void BeatTrackerMeanOfASteadyToneIsItsLevel()
    {
        using (Envelope env = Envelope.CreateHamming(4096))
        using (Spectra sp = Analyze(Tone(4096, 523.25, 44100), env, 4096))
        using (ChromaticSpectra chrom = ChromaticSpectra.Create_BandProcess(sp, ChromaticSpectra.time(4096, 44100)))
        using (BeatSpectra beat = BeatSpectra.Create())
            for (int frame = 0; frame < 3; frame++)
            {
                beat.process(chrom);
                for (int i = 0; i < chrom.spectra.len && frame > 0; i++)
                {
                    Assert.Equal(chrom.spectra[i], beat.e[i]);
                    Assert.Equal(0f, beat.b[i]);
                }
            }
    }

    // A 1000-frame clip at 1000 Hz holding its frame index f (left) and f * rightOffset (right).
    static AudioClip Clip(int channels, int rightOffset)
    {
        AudioClip clip = AudioClip.Create("ramp", 1000, channels, 1000, false);
        var data = new float[1000 * channels];
        for (int f = 0; f < 1000; f++)
            for (int c = 0; c < channels; c++) data[f * channels + c] = c == 0 ? f : f * rightOffset;
        clip.SetData(data, 0);
        return clip;
    }

    [Fact]
    public void AccumulateMonoMixesClipsWithGainsAtTheOffset()
    {
        var buffer = new SampleBuffer();
        buffer.clips.Add(Clip(1, 0)); buffer.gains.Add(0.5f);
        buffer.clips.Add(Clip(2, 3)); buffer.gains.Add(2f); // downmixes to 2f
        buffer.AccumulateMono(0.9, 256); // frame 900, wrapping to the start after 100 frames
        Assert.Equal(256, buffer.samples.Length);
        for (int i = 0; i < 256; i++)
        {
            int f = (900 + i) % 1000;
            Assert.Equal(0.5f * f + 2f * 2f * f, buffer.samples[i]);
        }
        Assert.Empty(buffer.clips);
    }

    [Fact]
    public void AccumulateStereoMixesClipsWithGainsAtTheOffset()
    {
        var buffer = new SampleBuffer();
        buffer.clips.Add(Clip(1, 0)); buffer.gains.Add(0.5f);
        buffer.clips.Add(Clip(2, -1)); buffer.gains.Add(2f);
        buffer.AccumulateStereo(1.25, 256); // frame 250
        Assert.Equal(512, buffer.samples.Length);
        for (int i = 0; i < 256; i++)
        {
            Assert.Equal(0.5f * (250 + i) + 2f * (250 + i), buffer.samples[2 * i]);
            Assert.Equal(0.5f * (250 + i) - 2f * (250 + i), buffer.samples[2 * i + 1]);
        }
    }

    [Fact]
    public void PluginErrorSurfacesAsFFTExceptionOnce()
    {
        using (Envelope env = Envelope.CreateHamming(1024))
        using (RawSpectra raw = fft.mono4k(new float[4096], null, env)) // the window does not fit the 4k transform
        {
            var e = Assert.Throws<FFTException>(() => fft.checkError());
            Assert.Contains("envelope", e.Message);
            fft.checkError(); // cleared
        }
    }
}
