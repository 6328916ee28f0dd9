/*
 * The tests boot the game, cue memory 1-1 and overwrite its intro clip with a generated 440 Hz
 * tone. They advance frames until the Metronome reaches a set time, and a callback samples the
 * decoration after every frame. Samples taken before 1.9 s count as rest and later ones as the
 * note, because the tone starts only at 2.12 s. Each test ends by requiring that no errors were
 * logged.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Beat-reactive decorations driven by the Metronome and the MusicAnalyzer.
public class BeatVisualsTests : GameTest
{
    /// <summary>
    /// Shortcut to the Metronome singleton that both Run and the samplers read.
    /// </summary>
    static Metronome Metro { get { return Metronome.Instance; } }

    // Memory 1-1's intro: silent until 60 ms before beat 4 (2.18 s), then a 440 Hz note (A5: octave band 5, slice 24).
    static void PlayNote()
    {
        MusicManager.Instance.CueMemoryMusic(1, 1);
        MusicManager.Instance.SetCurrentMusic();
        // The intro is overwritten after the track has been set, so the analyzer hears only the
        // generated tone.
        WriteNote(((ThreePartMusic)MusicManager.Instance.currentTrack).intro);
    }

    static void WriteNote(AudioClip clip)
    {
        var data = new float[clip.samples * clip.channels];
        for (int i = 0; i < data.Length; i++)
        {
            // Integer division turns the sample index into a frame index, so every channel of a
            // frame shares one time; in a two-channel 44100 Hz clip, sample 88200 is frame 44100,
            // so t is 1.0 s.
            float t = (float)(i / clip.channels) / clip.frequency;
            // The clamp keeps the tone silent up to 2.12 s and ramps it linearly to its full 0.005
            // amplitude by 2.22 s; e.g. at 2.17 s the factor is 0.5.
            data[i] = 0.005f * Mathf.Clamp01((t - 2.12f) * 10f) * Mathf.Sin(2 * Mathf.PI * 440f * t);
        }
        clip.SetData(data, 0);
    }

    static void Run(double until, Action<double> each)
    {
        // The callback runs after each frame, so it sees that frame's results, and the loop stops
        // on the first frame whose elapsed time reaches until.
        while (Metro.elapsedTime < until) { PlayerLoop.Frame(); each(Metro.elapsedTime); }
    }

    /// <summary>
    /// Each shape gets its own emissive material with _EmissionGain set to 0, so any gain a script
    /// writes shows up as a rise from zero.
    /// </summary>
    static GameObject Shape(Transform parent = null)
    {
        var go = new GameObject("shape");
        go.transform.parent = parent;
        go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("FX/Emissive"));
        go.GetComponent<Renderer>().material.SetFloat("_EmissionGain", 0f);
        return go;
    }

    /// <summary>
    /// n separate shapes with no parent, reused as light rows, grid rows and cube sets.
    /// </summary>
    static GameObject[] Row(int n) { return Enumerable.Range(0, n).Select(i => Shape()).ToArray(); }

    [Fact]
    public void HoneyCombPartsJumpOnTheirSubdivisionsAndFadeOff()
    {
        Boot();
        PlayNote();
        MusicHoneyComb comb = new GameObject("comb").AddComponent<MusicHoneyComb>();
        // All four parts are children of the comb, so their localPosition.y is the height each one
        // jumps to.
        Transform[] parts = Row(4).Select(p => { p.transform.parent = comb.transform; return p.transform; }).ToArray();
        comb.low = parts[0]; comb.mid = parts[1]; comb.high = parts[2]; comb.stat = parts[3];
        comb.lowBand = MusicBand.kOctave5;
        comb.lowBeat.sixteenthHeight = comb.lowBeat.eighthHeight = 1;
        comb.midBeat.sixteenthHeight = comb.midBeat.eighthHeight = 1;  // octave 3: barely reached
        comb.highBand = MusicBand.kInvalid;  // no band: always full height
        comb.highBeat.sixteenthHeight = comb.highBeat.eighthHeight = 1;
        comb.staticBeat.beatHeight = 0.5f;

        var peak = new float[5];  // low at rest, low, mid, high, static
        float expected = 0;
        Run(3, t =>
        {
            Assert.Equal(expected, comb.stat.localPosition.y, 4);  // a hit shows the frame after, then fades
            // Works out what the next frame should show: 1 on a measure, 0.5 on any other beat,
            // otherwise 0.9 of the last value; it is set only after the check above, so the first
            // frame expects 0.
            expected = Metro.measure ? 1 : Metro.beat ? 0.5f : expected * 0.9f;
            float low = comb.low.localPosition.y;
            // The low part fills slot 0 before 1.9 s and slot 1 after it, so one peak shows the
            // rest and the other shows the note.
            float[] now = { t < 1.9 ? low : 0, t < 1.9 ? 0 : low, comb.mid.localPosition.y, comb.high.localPosition.y, comb.stat.localPosition.y };
            for (int i = 0; i < 5; i++) peak[i] = Math.Max(peak[i], now[i]);
        });
        // The low part must stay near zero while silent, rise above 0.9 with the note in its band,
        // and the mid part must stay under 0.2.
        Assert.True(peak[0] < 0.05f && peak[1] > 0.9f && peak[2] < 0.2f, string.Join(" ", peak));
        Assert.Equal(1f, peak[3], 4);
        Assert.Equal(1f, peak[4], 4);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void CubeRingSpinsAndShrinksOnTheBeatWithItsBand()
    {
        Boot();
        PlayNote();
        CubeRingBeatAnim ring = new GameObject("ring").AddComponent<CubeRingBeatAnim>();
        ring.trigger = MusicBand.kOctave5;
        ring.counterclockwise = true;
        // frames counts every callback so the expected spin can be rebuilt after the run.
        int frames = 0;
        float restMin = 1, noteMin = 1;
        Run(3, t =>
        {
            frames++;
            Vector3 scale = ring.transform.localScale;
            if (t < 1.9) restMin = Math.Min(restMin, scale.x); else noteMin = Math.Min(noteMin, scale.x);
            // x and y shrink together and z is left alone.
            Assert.True(scale.y == scale.x && scale.z == 1);
        });
        // The ring turns a quarter of 360/60, that is 1.5 degrees, each frame, negative for
        // counterclockwise; e.g. 180 frames give -270 degrees. The absolute Dot accepts either
        // sign of the same rotation.
        Quaternion expected = Quaternion.AngleAxis(-0.25f * 360 / 60 * frames, Vector3.forward);
        Assert.True(Mathf.Abs(Quaternion.Dot(expected, ring.transform.rotation)) > 0.99999f);
        Assert.True(restMin > 0.995f, "rest " + restMin);
        Assert.InRange(noteMin, 0.974f, 0.98f);  // 1 - 0.1 * maxDisp on a full beat
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ColorRandomizerGivesEachLightAnOctaveBandAnyTime()
    {
        Boot();
        // A fixed seed makes the random bands the same on every run.
        UnityEngine.Random.seed = 7;
        SimpleBeatAnim[] lights = Row(40).Select(go =>
        {
            SimpleBeatAnim anim = go.AddComponent<SimpleBeatAnim>();
            anim.trigger = MusicBand.kA5;
            go.AddComponent<SimpleBeatColorRandomizer>();
            return anim;
        }).ToArray();
        // An object with no SimpleBeatAnim; the empty mErrors check below shows the randomizer
        // leaves it alone without logging an error.
        new GameObject("bare").AddComponent<SimpleBeatColorRandomizer>();  // nothing to randomize
        PlayerLoop.Frame();
        Assert.All(lights, l => Assert.Equal(MetronomeTiming.kWhenever, l.timing));
        // Every trigger is moved from kA5 into the range kBase to kHighs, and timing is set to
        // kWhenever.
        Assert.All(lights, l => Assert.InRange(l.trigger, MusicBand.kBase, MusicBand.kHighs));
        // Among 40 lights, at least 6 different bands must appear, so the choice is really spread.
        Assert.True(lights.Select(l => l.trigger).Distinct().Count() >= 6);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void AnimVectorsFollowTimeAndTheBeat()
    {
        Boot();
        Metro.Initialize(120, 4);
        var sine = new SineWaveAnimVector3 { baseValue = Vector3.one, amplitude = new Vector3(2, 0, -1), period = 2 };
        var speed = new SpeedAnimVector3 { baseValue = Vector3.up, speed = new Vector3(3, 0, 0) };
        sine.Reset();
        speed.Reset();
        // At 120 bpm a 2-beat period lasts 1 s, and 15 frames make 0.25 s, so the sine is at its
        // peak: one plus (2, 0, -1) gives (3, 1, 0). Speed adds (3, 0, 0) times 0.25 to up, giving
        // (0.75, 1, 0).
        for (int i = 0; i < 15; i++) { PlayerLoop.Frame(); sine.Update(); speed.Update(); }  // 0.25 s: a quarter cycle of 2 beats
        Assert.True((sine.value - new Vector3(3, 1, 0)).magnitude < 1e-3f);
        Assert.True((speed.value - new Vector3(0.75f, 1, 0)).magnitude < 1e-3f);
        sine.Reset();
        sine.Update();
        // After one Update from phase 0, x has just started to rise above the base of 1.
        Assert.InRange(sine.value.x, 1.01f, 1.3f);  // restarted from phase 0
    }

    // A scene holding MusicTest cues its track; the band and spectrum bars are spawned from a template.
    [Fact]
    public void MusicTestScenePlaysAndRaisesTheNotesBars()
    {
        Boot();
        GameObject scene = new GameObject("scene");
        scene.SetActive(false);  // Awake cues the music
        scene.AddComponent<MusicTest>().levelMusic = MusicChoice.kLevel1Memory1;
        MusicTestBands bands = new GameObject("bands").AddComponent<MusicTestBands>();
        MusicTestSpectra spectra = new GameObject("spectra").AddComponent<MusicTestSpectra>();
        // Bands and spectra share one template object, and the spawned bars become children of
        // each script's own transform.
        bands.templateInstance = spectra.templateInstance = new GameObject("bar");
        scene.SetActive(true);
        PlayerLoop.Frame();  // the first Update plays it
        WriteNote(Assert.IsType<ThreePartMusic>(MusicManager.Instance.currentTrack).intro);
        // Enumerating a Transform gives its children, so bars and slices are the spawned objects
        // in order.
        Transform[] bars = bands.transform.Cast<Transform>().ToArray(), slices = spectra.transform.Cast<Transform>().ToArray();
        Assert.Equal(ChromaticSpectra.BandCount(), bars.Length);
        Assert.Equal(ChromaticSpectra.SpectrumCount(), slices.Length);
        // The fourth bar's spawn position pins down the layout: spaced along x and lifted half a
        // unit.
        Assert.Equal(new Vector3(-3, 0.5f, 0), bars[3].localPosition);

        float[] peak = new float[bars.Length], slice = new float[slices.Length];
        Run(3, t =>
        {
            // Peaks are collected only after 1.9 s, while the note sounds.
            for (int i = 0; i < peak.Length && t > 1.9; i++) peak[i] = Math.Max(peak[i], bars[i].localScale.y);
            for (int i = 0; i < slice.Length && t > 1.9; i++) slice[i] = Math.Max(slice[i], slices[i].localScale.y);
        });
        Assert.Equal(3, Array.IndexOf(peak, peak.Max()));  // octave 5
        Assert.True(peak[3] > 9f, "peak " + peak[3]);
        Assert.Equal(24, Array.IndexOf(slice, slice.Max()));  // A5
        // A bar's y is half its height plus 0.5, so stretching it leaves its base where it was.
        Assert.Equal(bars[3].localScale.y / 2 + 0.5f, bars[3].localPosition.y, 4);  // standing on its base
        Assert.Empty(mErrors);
    }
    // 6x6 grids: row i follows band i (octave 5 is row 3) and fills square by square; cubes follow spectrum slices.
    [Fact]
    public void GridsFillByBandAndCubesFollowTheirSlices()
    {
        Boot();
        PlayNote();
        MusicTestBands2D grid = new GameObject("grid").AddComponent<MusicTestBands2D>();
        MusicTestBands2Dv2 wave = new GameObject("wave").AddComponent<MusicTestBands2Dv2>();
        // Twelve rows of six: grid gets a[0] to a[5] and wave gets the same arrays as b, which is
        // a[6] to a[11], so lit and the wave checks index both through a.
        GameObject[][] a = Enumerable.Range(0, 12).Select(i => Row(6)).ToArray(), b = a.Skip(6).ToArray();
        grid.baseSquares = a[0]; grid.oct3Squares = a[1]; grid.oct4Squares = a[2]; grid.oct5Squares = a[3]; grid.oct6Squares = a[4]; grid.oct7Squares = a[5];
        wave.baseSquares = b[0]; wave.oct3Squares = b[1]; wave.oct4Squares = b[2]; wave.oct5Squares = b[3]; wave.oct6Squares = b[4]; wave.oct7Squares = b[5];
        MusicTestSpectra3D beatCubes = new GameObject("cubes").AddComponent<MusicTestSpectra3D>();
        MusicTestSpectra3Dv2 cubes = new GameObject("cubes2").AddComponent<MusicTestSpectra3Dv2>();
        beatCubes.cubes = Row(30);
        cubes.cubes = Row(30);

        var lit = new int[12];
        float gain = 0, waveMin = 1, waveMax = 0, top = 0, top2 = 0;
        Run(3, t =>
        {
            // Rows are sampled only after 1 s, skipping the first frames.
            for (int r = 0; r < 12 && t > 1; r++)
            {
                lit[r] = Math.Max(lit[r], a[r].Count(s => s.GetComponent<Renderer>().enabled));
                gain = Math.Max(gain, a[r].Max(s => s.GetComponent<Renderer>().material.GetFloat("_EmissionGain")));
                if (r > 5) waveMin = Math.Min(waveMin, a[r].Min(s => s.transform.localScale.y));
                if (r > 5) waveMax = Math.Max(waveMax, a[r].Max(s => s.transform.localScale.y));
            }
            float[] h = beatCubes.cubes.Select(c => c.transform.localScale.y).ToArray();
            if (Metro.beat && t < 1.9) Assert.All(h, y => Assert.Equal(0.1f, y));  // the floor a faded cube snaps back to
            if (h.Max() > 1) Assert.Equal(24, Array.IndexOf(h, h.Max()));  // A5
            // Cube 24 is the A5 slice; top and top2 keep its tallest height in each cube set.
            top = Math.Max(top, h[24]);
            top2 = Math.Max(top2, cubes.cubes[24].transform.localScale.y);
        });
        // In both grids the octave 5 row lights all six squares, the octave 4 row two, and every
        // other row one.
        Assert.Equal(new[] { 1, 1, 2, 6, 1, 1, 1, 1, 2, 6, 1, 1 }, lit);
        Assert.InRange(gain, 0.2f, 0.25f);
        Assert.True(waveMin > 0.2999f && waveMin < 0.32f && waveMax > 0.48f && waveMax < 0.5001f);  // height 0.4 +- 0.1
        // Both cube sets must reach exactly 10 at the A5 cube.
        Assert.True(top == 10 && top2 == 10);
        Assert.Empty(mErrors);
    }

    // A blade sways by maxRotation degrees, left and right on alternate beats, stretched by how quiet its band was.
    [Fact]
    public void GrassSwaysOnAlternateBeats()
    {
        Boot();
        PlayNote();
        UnityEngine.Random.seed = 3;
        MusicTestGrass blade = new GameObject("blade").AddComponent<MusicTestGrass>();
        blade.band = MusicBand.kOctave5;
        float angle = 0, right = 0, stretch = 0;
        int beats = 0, sways = 0;
        Run(1.9, t =>
        {
            // The blade's local right axis after rotation; its angle from Atan2 in degrees is the
            // sway, negative for one side and positive for the other.
            Vector3 tip = blade.transform.localRotation * Vector3.right;
            float a = Mathf.Atan2(tip.y, tip.x) * Mathf.Rad2Deg;
            // On each beat, it counts whether the blade is on the negative side beyond -40
            // degrees.
            if (Metro.beat) { beats++; if (a < -40) sways++; }
            angle = Math.Min(angle, a);
            right = Math.Max(right, a);
            stretch = Math.Max(stretch, blade.transform.localScale.y);
        });
        Assert.InRange(angle, -46f, -44f);
        Assert.InRange(right, 44f, 46f);
        // Three beats fall in the 1.9 s run, and one or two of them must find the blade swayed to
        // the negative side.
        Assert.Equal(3, beats);
        Assert.InRange(sways, 1, 2);
        Assert.InRange(stretch, 1.48f, 1.53f);  // silent band: half again as tall
        Assert.Empty(mErrors);
    }
}
