using HutongGames.PlayMaker;
using UnityEngine;
using Xunit;

// How a memory's camera paths flow (the track, its exit, the scene change at a path's end) and the scripted pieces
// a scene holds: PlayMaker actions, beat-timed simple animations, the soak tester, the merge prototype.
public class SceneFlowTests : GameTest
{

    int mPad = -1;

    public override void Dispose()
    {
        base.Dispose();
        if (mPad >= 0) NativeStub_DisconnectGamepad(mPad);
        SaveData.InvalidateCurrentSave();
    }

    static CameraPathAnimator Path(string name, Vector3 from, Vector3 to, float seconds, Transform animated = null)
    {
        var go = new GameObject(name);
        go.AddComponent<CameraPath>().points = new[] { from, to };
        var path = go.AddComponent<CameraPathAnimator>();
        path.useDuration = seconds > 0f; path.rawPathDuration = seconds; path.animationObject = animated;
        return path;
    }

    // The memory's track loops along 40 units; an event sends the camera off to its exit path, 4 units aside.
    static MemTrackExit Track(Transform cam, CameraPathAnimator exit, float seconds, float at)
    {
        exit.playOnStart = false;
        var track = Path("MemTrack", Vector3.zero, new Vector3(0f, 0f, 40f), seconds, cam);
        track.animationMode = CameraPathAnimator.animationModes.loop;
        track.cameraPath.eventList.points.Add(new CameraPathEvent { percent = at, target = track.gameObject, methodName = "StartExitPath" });
        var m = track.gameObject.AddComponent<MemTrackExit>();
        m.pathStart = 0.25f; m.pathEnd = 0.75f; m.cameraExitPath = exit.cameraPath;
        return m;
    }

    [Fact]
    public void ATrackEventGlidesTheCameraOntoTheExitPathAtTheTracksSpeed()
    {
        var cam = new GameObject("Main Camera").transform;
        var exit = Path("ExitPath", new Vector3(4f, 0f, 20f), new Vector3(4f, 0f, 60f), 4f, cam);
        var m = Track(cam, exit, 4f, 0.5f); // 10 units a second, the event at 2 s
        var track = m.GetComponent<CameraPathAnimator>();
        track.cameraPath.speedList.listEnabled = false;
        PlayerLoop.RunSeconds(0.5f);
        Assert.False(m.available);
        PlayerLoop.RunSeconds(1f);
        Assert.True(m.available);
        PlayerLoop.RunSeconds(0.6f);
        Assert.Contains("stopping anim MemTrack; speed 10", mLog);
        Assert.False(track.isPlaying || exit.isPlaying);
        Assert.InRange(cam.position.x, 0.3f, 1.7f);
        PlayerLoop.RunSeconds(0.4f);
        Assert.True(exit.isPlaying && !m.available);
        Assert.Contains("starting exit anim", mLog);
        Assert.InRange(cam.position.z, 20f, 22f);
        Assert.Empty(mErrors);
    }

    // Off a speed list the glide takes the list's speed there, but never under 5 units a second.
    [Fact]
    public void TheGlideOffASlowSpeedListTakesFiveUnitsASecond()
    {
        var cam = new GameObject("Main Camera").transform;
        var exit = Path("ExitPath", new Vector3(4f, 0f, 2f), new Vector3(4f, 0f, 60f), 4f, cam);
        var speeds = Track(cam, exit, 0f, 0.05f).GetComponent<CameraPath>().speedList.points;
        speeds.Add(new CameraPathSpeed { percent = 0f, speed = 2f });
        speeds.Add(new CameraPathSpeed { percent = 1f, speed = 2f });
        PlayerLoop.RunSeconds(1.5f); // the event at 1 s
        Assert.Contains("stopping anim MemTrack; speed 2", mLog);
        Assert.False(exit.isPlaying);
        PlayerLoop.RunSeconds(0.5f);
        Assert.True(exit.isPlaying);
        Assert.Empty(mErrors);
    }

    static SetSceneAtEndOfCameraPath SceneExit(float pathSeconds, float fadeDelay, float fadeDuration)
    {
        var exit = Path("CameraPath", Vector3.zero, Vector3.forward, pathSeconds).gameObject.AddComponent<SetSceneAtEndOfCameraPath>();
        exit.sceneName = "next"; exit.fadeDelay = fadeDelay; exit.fadeDuration = fadeDuration;
        return exit;
    }

    // On a 4 s path, the fade from 1 s runs over the rest of the path, or over the duration given.
    [Theory]
    [InlineData(-1f, 0.5f)]
    [InlineData(0.5f, 1f)]
    public void TheSceneFadeRunsOverTheRestOfThePathUnlessGivenADuration(float duration, float alpha)
    {
        Boot();
        SceneExit(4f, 1f, duration);
        PlayerLoop.RunSeconds(2.5f);
        Assert.True(GameManager.Instance.isLoadingScene);
        Assert.Equal(alpha, HudManager.Instance.transition.fade.alpha, 1);
    }

    [Fact]
    public void AFadeDelayPastThePathsEndLoadsTheSceneThenWithoutAFade()
    {
        Boot();
        PlayerLoop.RegisterScene("next", () => { });
        SceneExit(2f, 3f, -1f);
        PlayerLoop.RunSeconds(2.5f);
        Assert.False(GameManager.Instance.isLoadingScene);
        PlayerLoop.RunSeconds(0.7f);
        Assert.Equal("next", Application.loadedLevelName);
        Assert.False(HudManager.Instance.transition.visible);
        Assert.Empty(mErrors);
    }

    // An FSM whose first state runs the action, then goes to "Done" once it has finished.
    static Fsm Fsm(GameObject go, FsmStateAction action)
    {
        var run = new FsmState { Name = "Run", Actions = { action } };
        run.Transitions.Add(new FsmTransition { EventName = "FINISHED", ToState = "Done" });
        var fsm = go.AddComponent<PlayMakerFSM>().Fsm;
        fsm.States.AddRange(new[] { run, new FsmState { Name = "Done" } });
        return fsm;
    }

    static Animation Anim(GameObject go, params string[] clips)
    {
        var anim = go.AddComponent<Animation>();
        foreach (string c in clips) anim.AddClip(new AnimationClip { name = c }, c);
        anim.clip = anim[clips[0]].clip;
        return anim;
    }

    // Timed to the measure (2.18 s at the metronome's 110 bpm), the named clip of the FSM's object plays once.
    [Fact]
    public void AnAnimTriggerPlaysItsClipAtTheNextMeasureOnly()
    {
        Boot();
        var go = new GameObject("Molecule");
        var anim = Anim(go, "idle", "flash");
        var fsm = Fsm(go, new AnimTrigger { timing = MetronomeTiming.kMeasure, animName = "flash" });
        PlayerLoop.RunSeconds(1.5f); // past two beats
        Assert.False(anim.isPlaying);
        Assert.Equal("Run", fsm.ActiveStateName);
        PlayerLoop.RunSeconds(1f);
        Assert.True(anim.IsPlaying("flash"));
        Assert.Equal("Done", fsm.ActiveStateName);
        anim.Stop();
        PlayerLoop.RunSeconds(2.3f);
        Assert.False(anim.isPlaying);
        Assert.Empty(mErrors);
    }

    // Played at once, the trigger finishes its state; a state left before its measure plays nothing later.
    [Fact]
    public void AnAnimTriggerAtOnceMovesOnAndOneLeftBeforeItsMeasureStaysQuiet()
    {
        Boot();
        var now = new GameObject("Now");
        var nowAnim = Anim(now, "flash");
        var fsmNow = Fsm(now, new AnimTrigger { animName = "flash" });
        var later = new GameObject("Later");
        var laterAnim = Anim(later, "flash");
        var fsmLater = Fsm(later, new AnimTrigger { timing = MetronomeTiming.kMeasure, animName = "flash" });
        fsmLater.States[0].Transitions.Add(new FsmTransition { EventName = "LEAVE", ToState = "Done" });
        PlayerLoop.Frames(2);
        Assert.True(nowAnim.IsPlaying("flash"));
        Assert.Equal("Done", fsmNow.ActiveStateName);
        fsmLater.Event("LEAVE");
        PlayerLoop.RunSeconds(2.5f);
        Assert.False(laterAnim.isPlaying);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void APlaySFXStatePlaysItsSoundAndMovesOn()
    {
        Boot();
        var fsm = Fsm(new GameObject("Meter"), new PlaySFX { sfxType = SFX.kMeterUp, modal = true, oneShot = false });
        PlayerLoop.Frame();
        AudioSource src = SFXManager.Instance.GetModalSFX(SFX.kMeterUp).src;
        Assert.True(src.isPlaying && src.clip.name == "meterUp");
        PlayerLoop.Frame();
        Assert.Equal("Done", fsm.ActiveStateName);
        Assert.Empty(mErrors);
    }

    // Periods count beats of the metronome (110 bpm, 0.545 s a beat): a move over 2 beats, a blink every beat.
    [Fact]
    public void SimpleAnimsMoveAndBlinkOverTheirBeats()
    {
        Boot();
        var a = new GameObject("Mover").AddComponent<SimpleAnim>();
        a.anim.type = SimpleAnimVector3.Type.Linear;
        a.anim.linear.start = Vector3.zero; a.anim.linear.end = new Vector3(0f, 0f, 10f); a.anim.linear.period = 2f;
        var b = new GameObject("Blinker").AddComponent<SimpleAnim>();
        b.target = SimpleAnim.Target.Scale;
        b.anim.type = SimpleAnimVector3.Type.Toggle;
        ((ToggleAnimVector3)b.anim.animValue).onValue = 2f * Vector3.one;
        PlayerLoop.RunSeconds(0.7f);
        Assert.InRange(a.transform.position.z, 6.2f, 6.7f);
        Assert.Equal(2f * Vector3.one, b.transform.localScale);
        PlayerLoop.RunSeconds(0.5f);
        Assert.InRange(a.transform.position.z, 10f, 10.2f);
        Assert.Equal(Vector3.zero, b.transform.localScale);
        Assert.Empty(mErrors);
    }

    // A debug build left idle 30 s in the pause menu soak-tests it: one of its actions at random, taken.
    [Fact]
    public void LeftIdleInADebugBuildThePauseMenuTakesARandomAction()
    {
        PlayerLoop.isDebugBuild = true;
        Boot();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        var phase = new GameObject("Phase").AddComponent<PhaseManager>();
        PlayerLoop.Frame();
        phase.StartPhase();
        PlayerLoop.PressKey(KeyCode.Escape);
        PlayerLoop.Frame();
        PlayerLoop.ReleaseKey(KeyCode.Escape);
        Assert.True(GameManager.Instance.paused);
        PlayerLoop.RunSeconds(29.5f);
        Assert.DoesNotContain(mLog, l => l.StartsWith("[SOAK]"));
        PlayerLoop.RunSeconds(1.5f);
        string action = Assert.Single(mLog, l => l.StartsWith("[SOAK]")).Substring(26);
        PlayerLoop.Frame();
        if (action == "Resume") Assert.False(GameManager.Instance.paused);
        else Assert.True(HudManager.Instance.transition.visible, action);
        Assert.Empty(mErrors);
    }

    // The merge prototype: the left stick pushes the left object until the target draws it in and holds it for
    // the timeout; the right one, left alone, is pushed out to the window's edge.
    [Fact]
    public void TheMergePrototypeDrawsAPushedObjectInThenExpelsItAfterTheTimeout()
    {
        Boot();
        for (int i = 0; i < atrophy.Gamepad.maxConnected; ++i) NativeStub_DisconnectGamepad(i);
        mPad = NativeStub_ConnectGamepad((int)atrophy.Gamepad.Type.Xbox);
        var go = new GameObject("MergeTest");
        go.SetActive(false);
        var m = go.AddComponent<MergeTest>();
        System.Func<string, Transform> thing = n => { var t = new GameObject(n); t.AddComponent<MeshRenderer>().material = new Material((Shader)null); return t.transform; };
        m.things = new[] { thing("Left"), thing("Right") };
        m.target = thing("Target");
        m.window = new Vector2(2f, 1f);
        m.timeout = 2f;
        m.resistance = new AnimationCurve(new Keyframe(0f, -0.01f), new Keyframe(0.3f, -0.01f, 0f, 0.1f),
            new Keyframe(0.4f, 0f, 0.1f, 0.0133f), new Keyframe(1f, 0.008f, 0.0133f, 0.0133f));
        go.SetActive(true);
        NativeStub_SetGamepadJoystick(mPad, 0, 1f, 0f);
        PlayerLoop.RunSeconds(2f); // drawn in within 0.4 of the window (0.8 units), to within 0.03 (0.06)
        Assert.InRange(m.things[0].position.magnitude, 0f, 0.064f);
        PlayerLoop.RunSeconds(1.5f); // 2 s after the draw-down began: expelled the way it came
        Assert.InRange(m.things[0].position.x, -2f, -0.8f);
        Assert.Equal(2f, m.things[1].position.x, 3);
        Assert.Empty(mErrors);
    }
}
