/*
 * Builds a level scene inside the test player loop and checks pausing, the pause menu, overlay
 * dialogs, quitting, restarting and game over. StartPhase boots, makes a default profile current,
 * creates a tagged HUD root and a PhaseManager, and finds the PauseMenu. It then cues music and
 * waits for it to load before starting the phase. AssertPaused checks five effects of the pause
 * state together: the manager's flag, time scale, HUD, the pause group and the phase's input.
 * Dispose clears the current save and restores FrontMenu's source.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Pausing during a phase (Escape, the pad's Start, the platform overlay, focus loss), the pause menu and
// the overlay dialogs on top of the input layers, leaving through the fade, and game over.
public class PauseTests : GameTest
{

    /// <summary>
    /// Set by StartPhase. Null in any test that has not called it.
    /// </summary>
    GameObject mHud;
    PhaseManager mPhase;
    PauseMenu mMenu;

    GameManager gm { get { return GameManager.Instance; } }
    /// <summary>
    /// The pause group shown depends on the control mode: the camera group or the controller group.
    /// </summary>
    GameObject pauseGroup { get { return (Game.isCamera ? mMenu.cameraGroup : mMenu.controllerGroup).gameObject; } }

    // where the front menu was entered from stays as the other tests expect it
    static readonly System.Reflection.FieldInfo sSource = typeof(FrontMenu).GetField("sSource", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
    /// <summary>
    /// Captured when the test is constructed, before any test changes the source.
    /// </summary>
    readonly object mSource = sSource.GetValue(null);

    public override void Dispose()
    {
        base.Dispose();
        // The current save is dropped after base teardown, so the profile StartPhase made is not
        // left for later tests.
        SaveData.InvalidateCurrentSave();
        sSource.SetValue(null, mSource);
    }

    // A level scene (a profile current, as the front menu leaves it): its bootstrap, the HUD root, a phase
    // that has started, and the music cued for it playing.
    void StartPhase(System.Action cueMusic)
    {
        Boot();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        mHud = new GameObject("HUD") { tag = "HUD" };
        mHud.AddComponent<UIRoot>();
        mPhase = new GameObject("Phase").AddComponent<PhaseManager>();
        // Found by type after Boot and before the phase starts.
        mMenu = Object.FindObjectOfType<PauseMenu>();
        cueMusic();
        // Waits at most 60 frames. If the music is still loading after that, the setup goes on
        // anyway.
        for (int i = 0; i < 60 && MusicManager.Instance.isLoading; i++) PlayerLoop.Frame();
        MusicManager.Instance.SetCurrentMusic();
        PlayerLoop.Frame();
        // The phase starts only after a frame with the current music set.
        mPhase.StartPhase();
        PlayerLoop.Frame();
    }

    /// <summary>
    /// Counts every AudioSource playing right now.
    /// </summary>
    static int Playing() { return System.Array.FindAll(Object.FindObjectsOfType<AudioSource>(), a => a.isPlaying).Length; }

    static void Press(KeyCode key)
    {
        // The key is held for one frame, then released, then 0.1 s is run before the caller checks
        // state.
        PlayerLoop.PressKey(key);
        PlayerLoop.Frame();
        PlayerLoop.ReleaseKey(key);
        PlayerLoop.RunSeconds(0.1f);
    }

    void AssertPaused(bool paused)
    {
        Assert.Equal(paused, gm.paused);
        // Time scale is 0 while paused and 1 otherwise.
        Assert.Equal(paused ? 0f : 1f, Time.timeScale);
        Assert.Equal(!paused, mHud.activeSelf);
        Assert.Equal(paused, pauseGroup.activeSelf);
        // While paused, the phase must lose input.
        Assert.Equal(!paused, InputManager.CanReceiveInput(mPhase));
    }

    [Fact]
    public void EscapePausesThePhaseAndItsMusicAndThePauseMenuResumes()
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        Assert.IsType<MusicObject>(MusicManager.Instance.currentTrack);
        // Counts the sources before the pause, so the resume can be checked against the same
        // number.
        int playing = Playing();
        Assert.True(playing > 0);

        Press(KeyCode.Escape);
        AssertPaused(true);
        Assert.Equal(0, Playing());
        Assert.True(InputManager.CanReceiveInput(pauseGroup));

        Press(KeyCode.Escape);
        AssertPaused(false);
        Assert.Equal(playing, Playing());
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ThePadsStartPausesAndThePauseMenuTakesTheNextPress()
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        int pad = NativeStub_ConnectGamepad((int)atrophy.Gamepad.Type.Xbox);
        try
        {
            PlayerLoop.Frame();
            foreach (bool paused in new[] { true, false })
            {
                // The first press pauses and the second resumes. Start is held for two frames and
                // released before checking.
                NativeStub_SetGamepadButton(pad, (int)atrophy.XboxGamepad.ButtonIndex.Start, 255);
                PlayerLoop.Frames(2);
                NativeStub_SetGamepadButton(pad, (int)atrophy.XboxGamepad.ButtonIndex.Start, 0);
                PlayerLoop.RunSeconds(0.1f);
                AssertPaused(paused);
            }
        }
        finally { NativeStub_DisconnectGamepad(pad); PlayerLoop.Frame(); }
        Assert.Empty(mErrors);
    }

    [Fact]
    public void AConfirmationHoldsTheTopLayerOverThePauseMenu()
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        var answers = new List<bool>();
        // Opening a confirmation pauses on its own, without Escape.
        gm.overlay.ShowLocalizedConfirmation("confirmQuit", answers.Add);
        PlayerLoop.Frame();
        AssertPaused(true);
        Assert.Equal("Quit the game?", gm.overlay.confirmLabel.text);

        Press(KeyCode.Escape);   // the pause menu is under the dialog: no resume
        Assert.True(gm.paused && gm.overlay.visible);

        gm.overlay.Confirm();
        Press(KeyCode.Escape);
        // Confirm records a true answer. Only after the dialog is gone does Escape reach the pause
        // menu and resume.
        Assert.Equal(new[] { true }, answers);
        AssertPaused(false);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void QuitFadesOutOnceAndLoadsTheFrontMenuUnpaused()
    {
        PlayerLoop.RegisterScene("frontMenu", () => new GameObject("FrontMenuScene"));
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        Press(KeyCode.Escape);
        mMenu.Quit();
        // The second Quit must not start a second load: the single log entry below checks this.
        mMenu.Quit();
        Assert.True(HudManager.Instance.transition.visible);
        Assert.False(InputManager.CanReceiveInput(pauseGroup));   // the loading layer

        PlayerLoop.RunSeconds(1f);
        Assert.Equal("frontMenu", Application.loadedLevelName);
        Assert.Contains(Object.FindObjectsOfType<GameObject>(), g => g.name == "FrontMenuScene");
        // The source is PauseMenu, and the menu music is cued for the front menu.
        Assert.Equal(FrontMenu.Source.PauseMenu, FrontMenu.source);
        Assert.Equal(MusicChoice.kMenu, MusicManager.Instance.cued.choice);
        Assert.Single(mLog, l => l.StartsWith("starting to load scene frontMenu"));
        Assert.False(gm.paused);
        Assert.True(InputManager.CanReceiveInput(mHud));

        PlayerLoop.RunSeconds(1.1f);   // the fade back in
        Assert.False(HudManager.Instance.transition.visible);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void RestartReloadsTheLevelsMainTrackWithItsMusic()
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(2));
        // Level index 1 loads mainTrack_02 and cues kLevel2Main.
        gm.levelIndex = 1;
        Press(KeyCode.Escape);
        mMenu.Restart();
        PlayerLoop.RunSeconds(1f);
        Assert.Equal("mainTrack_02", Application.loadedLevelName);
        Assert.Equal(MusicChoice.kLevel2Main, MusicManager.Instance.cued.choice);
        Assert.False(gm.paused);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ThePlatformOverlayAndFocusLossPauseOutsideTheEditor()
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        NativeStub_PostKernelEvent(0);   // overlay did activate
        PlayerLoop.Frame();
        AssertPaused(true);
        Assert.True(Cursor.visible);
        // Event 1 is posted before resuming.
        NativeStub_PostKernelEvent(1);
        mMenu.Resume();
        PlayerLoop.Frame();

        // Losing focus pauses and mutes. Regaining focus unmutes, but the game stays paused.
        gm.SendMessage("OnApplicationFocus", false);
        PlayerLoop.Frame();
        AssertPaused(true);
        Assert.True(MasterVolume.Instance.mute);
        gm.SendMessage("OnApplicationFocus", true);
        PlayerLoop.Frame();
        Assert.False(MasterVolume.Instance.mute);
        Assert.True(gm.paused);   // until the player resumes
        mMenu.Resume();
        PlayerLoop.Frame();

        // With isEditor set, losing and regaining focus leave the game unpaused.
        PlayerLoop.isEditor = true;
        gm.SendMessage("OnApplicationFocus", false);
        PlayerLoop.Frames(2);
        gm.SendMessage("OnApplicationFocus", true);
        AssertPaused(false);
        Assert.Empty(mErrors);
    }

    [Theory]
    [InlineData(-1, "frontMenu")]
    [InlineData(1, "mainTrack_02")]
    public void GameOverFadesOutAndReloadsThenResumes(int levelIndex, string scene)
    {
        StartPhase(() => MusicManager.Instance.CueMainTrackMusic(1));
        // From the inline data: -1 reloads frontMenu with source GameOver, and 1 reloads
        // mainTrack_02.
        gm.levelIndex = levelIndex;
        gm.GameOver();
        Assert.True(gm.gameOver && gm.paused && HudManager.Instance.transition.visible);
        Press(KeyCode.Escape);   // no pause menu during game over
        Assert.False(pauseGroup.activeSelf);

        PlayerLoop.RunSeconds(1f);
        Assert.Equal(scene, Application.loadedLevelName);
        Assert.False(gm.gameOver || gm.paused);
        // The game resumes after the reload, so time scale is back to 1.
        Assert.Equal(1f, Time.timeScale);
        if (levelIndex < 0) Assert.Equal(FrontMenu.Source.GameOver, FrontMenu.source);
        Assert.Empty(mErrors);
    }

    // A level scene's phase starts before its first unpaused frame switches from the menu music.
    [Fact]
    public void MenuMusicPausedDuringAPhaseResumes()
    {
        StartPhase(() => MusicManager.Instance.CueMenuMusic(1));
        var music = Assert.IsType<MenuMusic>(MusicManager.Instance.currentTrack);
        // Menu music cued for a level plays during the phase, stops with the pause and resumes
        // with it.
        Assert.True(music.source().isPlaying);
        Press(KeyCode.Escape);
        Assert.False(music.source().isPlaying);
        Press(KeyCode.Escape);
        Assert.False(gm.paused);
        Assert.True(music.source().isPlaying);

        // the level's first unpaused frame switches to its music: the menu music fades out and is unloaded
        MusicManager.Instance.CueMainTrackMusic(1);
        PlayerLoop.Frames(2);
        MusicManager.Instance.SetCurrentMusic();
        PlayerLoop.RunSeconds(2f);
        // After the switch to the level music and 2 s, the former track is gone.
        Assert.Null(MusicManager.Instance.former);
        Assert.Empty(mErrors);
    }
}
