/*
 * Checks music, beat timing and sound effects after the bootstrap by cueing a track, making it
 * current, then stepping PlayerLoop by frames or seconds and reading AudioSource volume, time and
 * play state, Metronome callback times, SFX volumes and analyzer band values. Play<T> is the
 * shared first step of most tests, and SourceOf finds the one source that holds a given clip.
 * Handlers added to Metronome's static events are removed in a finally block so they cannot fire
 * in later tests. Most tests end by asserting that mErrors stayed empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Music, beat analysis and SFX after the bootstrap.
public class MusicTests : GameTest
{
    static MusicManager Music { get { return MusicManager.Instance; } }

    /// <summary>
    /// Runs the cue, lets SetCurrentMusic promote the cued set to current, and returns currentTrack
    /// cast with as, so the result is null when the current track is not a T.
    /// </summary>
    static T Play<T>(Action cue) where T : class
    {
        cue();
        Music.SetCurrentMusic();
        return Music.currentTrack as T;
    }

    /// <summary>
    /// Single throws when no source, or more than one, holds the clip, so each call also asserts
    /// that exactly one source carries it.
    /// </summary>
    static AudioSource SourceOf(AudioClip clip)
    {
        return UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.clip == clip);
    }

    [Fact]
    public void MenuMusicFadesInCrossFadesAndGivesWayToTheLevelTrackWithItsSFX()
    {
        Boot();
        MenuMusic menu = Play<MenuMusic>(() => Music.CueMenuMusic(2));
        Assert.Equal(MenuMusicState.kLevel2, menu.currState);
        Assert.Equal(120, Metronome.Instance.beatsPerMinute);
        AudioSource two = menu.source();
        PlayerLoop.Frame();
        Assert.True(two.isPlaying && two.volume < 0.2f);
        // 1.5 s leaves half a second of margin past the one-second fade.
        PlayerLoop.RunSeconds(1.5f);                       // 120/120 s fade-in
        // Full menu volume is 0.8 times the manager's music volume, so the checks hold for any
        // musicVolume.
        float full = 0.8f * Music.musicVolume;
        Assert.Equal(full, two.volume, 3);
        menu.SetMenuMusicState(MenuMusicState.kLevel2);    // the track playing: it plays on
        PlayerLoop.RunSeconds(1.5f);
        Assert.True(two.isPlaying);
        Assert.Equal(full, two.volume, 3);

        menu.SetMenuMusicState(MenuMusicState.kLevel3);    // cross-fade over 120/128 s
        AudioSource three = menu.source();
        PlayerLoop.RunSeconds(0.5f);
        // Half a second into the 0.94 s cross-fade, both sources sit between 0.2 and full.
        Assert.True(three.volume > 0.2f && three.volume < full && two.volume > 0.2f && two.volume < full);
        PlayerLoop.RunSeconds(1f);
        Assert.Equal(full, three.volume, 3);
        // After 1.5 s in all, well past 120/128 s, the old source has stopped.
        Assert.False(two.isPlaying);

        // the main track: the menu fades out and is unloaded; the level's SFX bundle replaces the default
        MusicObject level = Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        Assert.Equal(110, Metronome.Instance.beatsPerMinute);
        PlayerLoop.RunSeconds(2f);
        // menu == null uses Unity's overloaded equality, which treats a destroyed object as null.
        Assert.True(menu == null && Music.former == null);
        Assert.True(SourceOf(level.getActiveBasicClip(0)).isPlaying);
        Assert.Contains(mLog, l => l.StartsWith("SfxManager: loading ") && l.EndsWith("sfxlevel1.bundle"));

        ModalRoundRobin sfx = SFXManager.Instance.GetModalSFX(SFX.kPhaseTransition);
        Assert.Equal("phaseTransition1", sfx.robins[0].clips[0].name);
        SFXManager.Instance.sfxVolume = 0.5f;
        sfx.PlayModal(3, false);                           // a single robin plays for any mode
        PlayerLoop.Frame();
        Assert.True(sfx.isPlaying && sfx.src.clip.name == "phaseTransition1");
        // With sfxVolume at 0.5 the modal source plays at 0.8 × 0.5 = 0.4.
        Assert.Equal(0.8f * SFXManager.Instance.sfxVolume, sfx.src.volume, 3);
        GUISFXManager.Instance.PlayClick();
        // The click plays at 0.7 × 0.5 = 0.35.
        Assert.Equal(0.7f * SFXManager.Instance.sfxVolume, GUISFXManager.Instance.src.volume, 3);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void MetronomeBeatsFollowTheTrackTempo()
    {
        Boot();
        MusicObject level = Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        AudioSource src = SourceOf(level.getActiveBasicClip(0));
        var beats = new List<double>();
        var measures = new List<double>();
        var heard = new List<double>();
        // Each beat records both the Metronome clock and the playing source's time, so the beat
        // can be compared with what is heard.
        Metronome.Callback onBeat = () => { beats.Add(Metronome.Instance.elapsedTime); heard.Add(src.time); };
        Metronome.Callback onMeasure = () => measures.Add(Metronome.Instance.elapsedTime);
        Metronome.OnBeat += onBeat;
        Metronome.OnMeasure += onMeasure;
        // At 60/110 ≈ 0.545 s a beat, 4.5 s holds beats up to 4.36 s; the ninth would fall at 4.91
        // s.
        try { PlayerLoop.RunSeconds(4.5f); }
        finally { Metronome.OnBeat -= onBeat; Metronome.OnMeasure -= onMeasure; }

        Assert.Equal(8, beats.Count);                      // 60/110 s a beat
        for (int k = 0; k < beats.Count; k++)
        {
            // Beat k is expected at (k+1) × 60/110 s, for example 0.545 s for k = 0, within 9 ms.
            Assert.InRange(beats[k] - (k + 1) * 60.0 / 110, -0.009, 0.009);
            Assert.Equal(beats[k], heard[k], 2);           // in step with the music
        }
        Assert.Equal(2, measures.Count);
        // A measure fires at the same clock value as every fourth beat.
        Assert.Equal(beats[3], measures[0]);
        Assert.Equal(beats[7], measures[1]);
        Assert.Empty(mErrors);
    }

    // Each 32nd of a beat fires once, in order, on the frame nearest its eighth of the beat.
    [Fact]
    public void Metronome32ndsFireOnTheirOwnEighthsOfTheBeat()
    {
        Boot();
        foreach (int bpm in new[] { 110, 150 })
        {
            // The test relies on Initialize restarting elapsedTime: otherwise at 150 bpm the clock
            // would already be past the 0.8 s bound left over from the 110 bpm run.
            Metronome.Instance.Initialize(bpm, 4);
            var ticks = new List<double>();
            Metronome.Callback on32nd = () => ticks.Add(Metronome.Instance.elapsedTime);
            Metronome.On32ndBeat += on32nd;
            // 120/bpm seconds is two beats, 1.09 s at 110 bpm.
            try { while (Metronome.Instance.elapsedTime < 120.0 / bpm) PlayerLoop.Frame(); }
            finally { Metronome.On32ndBeat -= on32nd; }
            Assert.Equal(16, ticks.Count);                 // two beats
            // A 32nd lasts 60/bpm/8 = 7.5/bpm s, so at 110 bpm tick k falls at (k+1) × 0.068 s.
            for (int k = 0; k < 16; k++) Assert.InRange(ticks[k] - (k + 1) * 7.5 / bpm, -0.009, 0.009);
        }
    }

    // Switching to the credits (90 bpm) past the level track's first sixteenth restarts the beat clock.
    [Fact]
    public void TrackSwitchMidBeatGivesTheNewTracksFirstSixteenth()
    {
        Boot();
        Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        PlayerLoop.RunSeconds(0.2f);                       // a 110 bpm sixteenth is 0.136 s
        // 0.2 s is already past the level track's first sixteenth at 0.136 s.
        Play<SimpleMusic>(() => Music.CueMusic(MusicChoice.kCredits));
        var sixteenths = new List<double>();
        Metronome.Callback on16th = () => sixteenths.Add(Metronome.Instance.elapsedTime);
        Metronome.On16thBeat += on16th;
        try { PlayerLoop.RunSeconds(0.25f); }
        finally { Metronome.On16thBeat -= on16th; }
        // 60/90/4 = 0.167 s, so exactly one sixteenth lands in 0.25 s; the next would be at 0.333
        // s, and the single value shows the clock restarted at the switch.
        Assert.InRange(Assert.Single(sixteenths) - 15.0 / 90, -0.009, 0.009);
    }

    [Fact]
    public void MemoryMusicPlaysIntroLoopOutroAfterTheLevelTrackFades()
    {
        Boot();
        Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        PlayerLoop.RunSeconds(1f);
        ThreePartMusic memory = Play<ThreePartMusic>(() => Music.CueMemoryMusic(1, 1));
        Assert.Equal(ThreePartMusicState.kIntro, memory.state);
        PlayerLoop.RunSeconds(2f);
        Assert.Null(Music.former);                         // the main track faded out and was unloaded
        Assert.True(SourceOf(memory.intro).isPlaying);
        Assert.Equal("memoryEcho1", SFXManager.Instance.GetModalSFX(SFX.kMemoryEcho).robins[0].clips[0].name);

        PlayerLoop.RunSeconds(7f);                         // intro 8.73 s, cross-fade 0.5 s
        Assert.Equal(ThreePartMusicState.kLoop, memory.state);
        // Once the intro has cross-faded, the loop source plays at the track's own volume.
        Assert.Equal(memory.volume, SourceOf(memory.loop).volume, 3);
        memory.BreakLoop();
        PlayerLoop.RunSeconds(17.3f);                      // loop 17.45 s, cross-fade 0.5 s
        Assert.Equal(ThreePartMusicState.kOutro, memory.state);
        // Sources that faded to silence may still be playing, so the volume filter keeps only what
        // is audible.
        var playing = UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.volume > 0.01f);
        Assert.Equal(memory.outro, Assert.Single(playing).clip);
        Assert.Equal(memory.volume, playing.First().volume, 2);
        // 4.5 s runs the outro to its end.
        PlayerLoop.RunSeconds(4.5f);
        Assert.True(memory.isDone());

        memory.StartMusic();                               // played again: intro, then the loop until broken
        Assert.True(SourceOf(memory.intro).isPlaying);
        // No BreakLoop is called on this second run, so after the intro the state stays kLoop.
        PlayerLoop.RunSeconds(26f);
        Assert.Equal(ThreePartMusicState.kLoop, memory.state);
        Assert.Equal(memory.volume, SourceOf(memory.loop).volume, 3);
    }

    // On a 144 Hz display: rows change on the beat and join in step with the track, after a pause too; a
    // row faded out comes back when the row is declined to it, and plays on when chosen again; the track
    // stays silent once its finish fade is done.
    [Fact]
    public void LevelMusicRowsJoinInStepComeBackAndFinishSilent()
    {
        // Each frame advances 1/144 s, about 6.9 ms.
        PlayerLoop.deltaTime = 1f / 144;
        Boot();
        MusicObject level = Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        AudioSource row0 = SourceOf(level.getActiveBasicClip(0));
        PlayerLoop.RunSeconds(2f);
        // BroadcastMessage sends OnPause to the manager's object and its children; the next 3 s
        // pass paused.
        Music.gameObject.BroadcastMessage("OnPause");
        PlayerLoop.RunSeconds(3f);
        Music.gameObject.BroadcastMessage("OnUnpause");
        Music.AdvanceRow();
        PlayerLoop.RunSeconds(1f);
        AudioSource row1 = SourceOf(level.getActiveBasicClip(0));
        Assert.NotSame(row0, row1);
        // The new row's time matches the old row's to a tenth of a second, so it joined in step
        // even after the pause.
        Assert.Equal(row0.time, row1.time, 1);
        float full = row1.volume;
        Music.DeclineRow();
        PlayerLoop.RunSeconds(1f);
        Assert.Same(row0, SourceOf(level.getActiveBasicClip(0)));
        Assert.Equal(full, row0.volume, 3);
        // Declining brings back the row 0 source at full volume while row 1 fades to silence.
        Assert.Equal(0f, row1.volume, 3);
        // Row 0 is already active; at this frame rate 144 frames is one second, and the lowest
        // volume seen must stay full, so choosing it again causes no dip.
        Music.SetRow(0);
        float least = full;
        for (int i = 0; i < 144; i++) { PlayerLoop.Frame(); least = Math.Min(least, row0.volume); }
        Assert.Equal(full, least, 3);
        Music.FinishMusic();
        PlayerLoop.RunSeconds(2f);
        // After the finish fade the track reports done while its source still plays at zero
        // volume.
        Assert.True(level.isDone() && row0.isPlaying);
        Assert.Equal(0f, row0.volume, 3);
        Assert.Empty(mErrors);
    }

    // An unlocked additive layer follows the rows too: its faded-out row comes back when the row is declined.
    [Fact]
    public void AdditiveLayerRowComesBack()
    {
        Boot();
        var template = new GameObject("source");
        template.AddComponent<AudioSource>().loop = true;
        var go = new GameObject("track");
        // Deactivating before AddComponent delays the component's Awake until SetActive(true),
        // after the template and matrices are set.
        go.SetActive(false);
        MusicObject track = go.AddComponent<MusicObject>();
        track.audioSourceTemplate = template;
        track.numAdditive = 1;
        // Each cell gets a stereo clip of 441000 samples at 44100 Hz, which is 10 s.
        Func<string, MusicEmitter> cell = n => new MusicEmitter { clip = AudioClip.Create(n, 441000, 2, 44100, false) };
        track.basicMatrix = new MusicMatrix(new[] { new MusicChannel(new[] { cell("base0"), cell("base1") }) });
        track.additiveMatrix = new MusicMatrix(new[] { new MusicChannel(new[] { cell("layer0"), cell("layer1") }) });
        go.SetActive(true);
        track.StartMusic();
        // Channel 0 of the additive matrix must be unlocked for its layer to be heard.
        track.unlockChannel(0);
        PlayerLoop.RunSeconds(1f);
        AudioSource layer0 = SourceOf(track.getActiveAdditiveClip(0));
        track.advanceMusic();
        PlayerLoop.RunSeconds(1f);
        Assert.Equal("layer1", track.getActiveAdditiveClip(0).name);
        track.declineMusic();
        PlayerLoop.RunSeconds(1f);
        Assert.Same(layer0, SourceOf(track.getActiveAdditiveClip(0)));
        // additiveMatrix[0][0] is layer0's cell, so its maxVolume is the volume the returned row
        // should reach.
        Assert.Equal(track.additiveMatrix[0][0].maxVolume, layer0.volume, 3);
    }

    // A set with no music interface (here the calibration entry names an SFX bundle) gives way to the next.
    [Fact]
    public void ASetWithoutMusicGivesWayToTheNext()
    {
        Boot();
        // The calibration entry now names the SFX bundle; the call's result is discarded since it
        // holds no music interface.
        Music.calibrationMusicFile.bundle = "sfxlevel1.bundle";
        Play<MusicInterface>(() => Music.CueMusic(MusicChoice.kCalibration));
        MenuMusic menu = Play<MenuMusic>(() => Music.CueMenuMusic(1));
        // Two frames are enough for the menu to play with no former set left behind.
        PlayerLoop.Frames(2);
        Assert.True(menu.source().isPlaying && Music.former == null);
    }

    [Fact]
    public void PausedMenuMusicResumes()
    {
        Boot();
        MenuMusic menu = Play<MenuMusic>(() => Music.CueMenuMusic(1));
        PlayerLoop.RunSeconds(2f);
        AudioSource src = menu.source();
        Music.gameObject.BroadcastMessage("OnPause");      // as GameManager.Pause sends it to every object
        PlayerLoop.RunSeconds(1f);
        float at = src.time;
        Assert.False(src.isPlaying);
        Music.gameObject.BroadcastMessage("OnUnpause");
        PlayerLoop.RunSeconds(1f);
        Assert.True(src.isPlaying);
        // About one second passes after the unpause, and the time shows that one second and none
        // of the paused one.
        Assert.Equal(at + 1f, src.time, 1);
        Assert.Empty(mErrors);
    }

    // The sound menu's music slider to 0 and back up: the menu and credits tracks come back at the new volume.
    [Fact]
    public void MusicMutedThenRaisedComesBackAtTheNewVolume()
    {
        Boot();
        MenuMusic menu = Play<MenuMusic>(() => Music.CueMenuMusic(1));
        PlayerLoop.RunSeconds(2f);
        float full = menu.source().volume;
        Music.musicVolume = 0f;                            // what GameOptions.musicVolume hands the manager
        PlayerLoop.Frame();
        Assert.Equal(0f, menu.source().volume);
        Music.musicVolume = 0.5f;
        PlayerLoop.Frame();
        // At half music volume the menu source drops to half its earlier full volume.
        Assert.Equal(full / 2, menu.source().volume, 3);

        SimpleMusic credits = Play<SimpleMusic>(() => Music.CueMusic(MusicChoice.kCredits));
        PlayerLoop.Frames(5);
        AudioSource src = SourceOf(credits.clip);
        // This level was reached at musicVolume 0.5, so raising it to 1 doubles it.
        float half = src.volume;
        Music.musicVolume = 0f;
        PlayerLoop.Frame();
        Music.musicVolume = 1f;
        PlayerLoop.Frame();
        Assert.Equal(half * 2, src.volume, 3);

        ThreePartMusic memory = Play<ThreePartMusic>(() => Music.CueMemoryMusic(1, 1));
        Music.musicVolume = 0f;
        PlayerLoop.Frame();
        Music.musicVolume = 0.5f;
        PlayerLoop.Frame();
        // After muting and raising to 0.5, the intro source ends at the volume the memory track
        // reports.
        Assert.Equal(memory.volume, SourceOf(memory.intro).volume, 3);
    }

    /// <summary>
    /// Builds an object whose emissive material starts at gain 0, with a SimpleBeatAnim triggered
    /// by the given band; Gain reads that material's gain.
    /// </summary>
    static SimpleBeatAnim Visual(MusicBand band)
    {
        var go = new GameObject(band.ToString());
        var material = new Material(Shader.Find("FX/Emissive"));
        material.SetFloat("_EmissionGain", 0f);
        go.AddComponent<MeshRenderer>().material = material;
        SimpleBeatAnim anim = go.AddComponent<SimpleBeatAnim>();
        anim.trigger = band;
        return anim;
    }

    static float Gain(SimpleBeatAnim a) { return a.GetComponent<Renderer>().material.GetFloat("_EmissionGain"); }

    // A 440 Hz note (A5: octave band 5) in a 48 kHz intro's first second, a rest, and the note again from 4 s.
    [Fact]
    public void AnalyzerLightsTheNotesBandOnEachOnset()
    {
        Boot();
        ThreePartMusic memory = Play<ThreePartMusic>(() => Music.CueMemoryMusic(1, 1));
        // Replaces the intro with a silent clip of the same length at 48 kHz, two channels, to be
        // filled below.
        AudioClip clip = memory.intro = AudioClip.Create("intro", (int)(memory.intro.length * 48000), 2, 48000, false);
        var data = new float[clip.samples * 2];
        for (int i = 0; i < clip.samples; i++)
        {
            float t = (float)i / clip.frequency;
            // Samples are interleaved, so left and right of sample i sit at 2i and 2i+1; the tone
            // has amplitude 0.5 before 1 s and from 4 s, silence between.
            data[2 * i] = data[2 * i + 1] = t < 1f || t >= 4f ? 0.5f * Mathf.Sin(2 * Mathf.PI * 440f * t) : 0f;
        }
        clip.SetData(data, 0);
        SimpleBeatAnim octave = Visual(MusicBand.kOctave5), note = Visual(MusicBand.kA5);

        float restPeak = 0, onsetPeak = 0, notePeak = 0, below = 0, band = 0;
        while (Metronome.Instance.elapsedTime < 5)
        {
            PlayerLoop.Frame();
            double t = Metronome.Instance.elapsedTime;
            // The rest window starts at 1.6 s so the first note's glow has time to decay before
            // the peak is tracked.
            if (t > 1.6 && t < 3.9) restPeak = Math.Max(restPeak, Gain(octave));
            // From 3.9 s the loop, which runs to 5 s, spans the second onset at 4 s.
            if (t >= 3.9)
            {
                onsetPeak = Math.Max(onsetPeak, Gain(octave));
                notePeak = Math.Max(notePeak, Gain(note));
                below = Math.Max(below, MusicAnalyzer.Instance.bandValues[(int)MusicBand.kOctave4]);
                band = Math.Max(band, MusicAnalyzer.Instance.bandValues[(int)MusicBand.kOctave5]);
            }
        }
        Assert.True(band > below, "octave 5 " + band + ", octave 4 " + below);
        Assert.True(restPeak < 0.05f, "rest " + restPeak);
        Assert.True(onsetPeak > 0.9f, "onset " + onsetPeak);
        Assert.True(notePeak > 0.9f, "note " + notePeak);
        Assert.Empty(mErrors);
    }

    // A random round robin never repeats a clip twice running; a sequential one cycles in order.
    [Fact]
    public void RoundRobinsVaryTheirClips()
    {
        Boot();
        var src = new GameObject("sfx").AddComponent<AudioSource>();
        // Three 100-sample mono clips named hit0 to hit2.
        AudioClip[] clips = Enumerable.Range(0, 3).Select(i => AudioClip.Create("hit" + i, 100, 1, 44100, false)).ToArray();
        var modal = new ModalRoundRobin { src = src, robins = new[] { new RoundRobinSFX { clips = clips }, new RoundRobinSFX { clips = clips, sequential = true } } };
        // Awake and Start are called by hand because the object is built with new, not attached to
        // a game object.
        modal.Awake();
        modal.Start();
        var heard = new List<string>();
        // Thirty random plays must reach all three clips and never repeat one back to back.
        for (int i = 0; i < 30; i++) { modal.PlayModal(0, false); heard.Add(src.clip.name); }
        Assert.Equal(3, heard.Distinct().Count());
        for (int i = 1; i < heard.Count; i++) Assert.NotEqual(heard[i - 1], heard[i]);
        heard.Clear();
        for (int i = 0; i < 4; i++) { modal.PlayModal(1, false); heard.Add(src.clip.name); }
        // The sequential robin wraps back to hit0 after hit2.
        Assert.Equal(new[] { "hit0", "hit1", "hit2", "hit0" }, heard);
    }

    // A menu sound manager woken after another takes over; each leaves no sound source behind it.
    [Fact]
    public void GUISFXManagersHandOverAndTakeTheirSourcesWithThem()
    {
        Boot();
        // The baseline count of sources after the boot, compared at the end.
        int sources = UnityEngine.Object.FindObjectsOfType<AudioSource>().Length;
        Func<GUISFXManager> wake = () =>
        {
            var go = new GameObject("menu sounds");
            // Inactive until the template is copied, so the component wakes with it set.
            go.SetActive(false);
            var gui = go.AddComponent<GUISFXManager>();
            gui.templateGUISFXSource = GUISFXManager.Instance.templateGUISFXSource;
            go.SetActive(true);
            return gui;
        };
        GUISFXManager older = wake(), newer = wake();
        UnityEngine.Object.Destroy(older.gameObject);
        // Destroy takes effect at the end of the frame, so a frame runs before checking the
        // instance.
        PlayerLoop.Frame();
        Assert.Same(newer, GUISFXManager.Instance);
        UnityEngine.Object.Destroy(newer.gameObject);
        PlayerLoop.Frame();
        // Once both are gone the count is back at the baseline.
        Assert.Equal(sources, UnityEngine.Object.FindObjectsOfType<AudioSource>().Length);
    }

    // FX events fired on the second beat; the animation plays at the music's rate.
    [Fact]
    public void FXEventsFireOnTheBeat()
    {
        Boot();
        Play<MusicObject>(() => Music.CueMainTrackMusic(1));
        var go = new GameObject("fx");
        var child = new GameObject("glow");
        child.transform.parent = go.transform;
        Renderer renderer = child.AddComponent<MeshRenderer>();
        Light light = child.AddComponent<Light>();
        Animation animation = go.AddComponent<Animation>();
        animation.AddClip(new AnimationClip(), "pulse");
        FXEvent hide = FXEvent.CreateVizEvent(), dark = FXEvent.CreateLightEvent(), pulse = FXEvent.CreateAnimEvent();
        hide.viz.visibilityEvent = VisibilityEventType.kDisable;
        dark.light.lightEvent = LightEventType.kOff;
        pulse.anim.animName = "pulse";
        pulse.anim.useMusicFPS = true;
        var events = new[] { hide, dark, pulse };
        // OnStart binds each event to the fx object and its child.
        foreach (FXEvent e in events) e.OnStart(go);
        int beats = 0;
        // The second beat falls at 2 × 60/110 ≈ 1.09 s.
        Metronome.Callback onBeat = () => { if (++beats == 2) foreach (FXEvent e in events) e.Fire(); };
        Metronome.OnBeat += onBeat;
        try
        {
            PlayerLoop.RunSeconds(0.8f);
            // 0.8 s is still before the second beat, so nothing has fired.
            Assert.True(renderer.enabled && light.enabled && !animation.isPlaying);
            // Another 0.5 s brings the clock to 1.3 s, past the firing.
            PlayerLoop.RunSeconds(0.5f);
        }
        finally { Metronome.OnBeat -= onBeat; }
        Assert.False(renderer.enabled || light.enabled);
        Assert.True(animation.IsPlaying("pulse"));
        // With useMusicFPS the clip plays at the track's beats per second, 110/60 ≈ 1.833.
        Assert.Equal(110f / 60f, animation["pulse"].speed, 3);
        // One Update after firing marks each event done.
        foreach (FXEvent e in events) { e.Update(); Assert.True(e.done); }
        Assert.Empty(mErrors);
    }
}
