using System.Linq;
using UnityEngine;
using Xunit;

// The last phases of a memory with a gamepad: the unleash (stick activity drains the progress into points) and the
// merge finale (both sticks bring the two lasers together), each started and stopped by its camera path's events.
public class FinalePhaseTests : GameTest
{

    readonly int mPad = NativeStub_ConnectGamepad((int)atrophy.Gamepad.Type.Xbox);
    readonly bool mIntro = GameOptions.introMovie; // a completed memory turns it off

    public FinalePhaseTests()
    {
        Boot();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        GameManager.Instance.score.progress = 1f; // as the earlier phases leave it
    }

    public override void Dispose()
    {
        NativeStub_DisconnectGamepad(mPad);
        GameOptions.introMovie = mIntro;
        base.Dispose();
        SaveData.InvalidateCurrentSave();
    }

    static GameObject Inactive(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    // The camera on the memory's last path; the phase object starts and stops on its events.
    static CameraPathAnimator Path(float seconds, GameObject phase, float start, float stop)
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var go = Inactive("CameraPath");
        var path = go.AddComponent<CameraPath>();
        path.points = new[] { Vector3.zero, new Vector3(0f, 0f, 10f * seconds) };
        path.eventList.points.Add(new CameraPathEvent { percent = start, target = phase, methodName = "StartPhase" });
        path.eventList.points.Add(new CameraPathEvent { percent = stop, target = phase, methodName = "StopPhase" });
        var anim = go.AddComponent<CameraPathAnimator>();
        anim.useDuration = true; anim.rawPathDuration = seconds; anim.animationObject = cam.transform;
        return anim;
    }

    GameplayUI mHud;

    static GameplayUI Hud<T>() where T : GameplayUI
    {
        var go = Inactive("HUD");
        var hud = go.AddComponent<T>();
        hud.scoreLabel = new GameObject("Score").AddComponent<UILabel>();
        hud.levelEndGroup = new GameObject("LevelEnd");
        go.SetActive(true);
        return hud;
    }

    void Wiggle(int frames)
    {
        for (int i = 0; i < frames; ++i) { NativeStub_SetGamepadJoystick(mPad, 0, i % 2 == 0 ? 1f : -1f, 0f); PlayerLoop.Frame(); }
    }

    // The end of a memory: the HUD, the finger lasers (they read the sticks) and the unleash, on the path's last part.
    UnleashPhase UnleashScene(float seconds)
    {
        mHud = Hud<ControllerGameplayUI>();
        var go = Inactive("Unleash");
        var unleash = go.AddComponent<UnleashPhase>();
        var lasers = new GameObject("FingerLasers").AddComponent<FingerLasers.FXFingerLasers>();
        var swoop = Inactive("Swoop").AddComponent<TrailRenderer>();
        swoop.sharedMaterial = new Material((Shader)null);
        lasers.prefab = swoop.gameObject;
        lasers.fx_center = new TrailRenderer[0];
        var anim = Path(seconds, go, 0.1f, 0.8f);
        go.SetActive(true); anim.gameObject.SetActive(true);
        return unleash;
    }

    [Fact]
    public void WigglingAStickUnleashesTheProgressAsPointsAndThePathShowsTheLevelEnd()
    {
        var unleash = UnleashScene(20f);
        PlayerLoop.RunSeconds(2.2f);
        Assert.Same(unleash, GameManager.Instance.phaseManager);

        Score score = GameManager.Instance.score;
        Wiggle(180); // 3 s of activity: 500 points and 0.1 progress a second
        Assert.InRange(score.value, 1470, 1530);
        Assert.Equal(0.7f, score.progress, 2);
        PlayerLoop.Frames(3); // still frames end the activity
        int points = score.value;
        PlayerLoop.RunSeconds(1f);
        Assert.Equal(points, score.value);
        Wiggle(480); // progress runs out after 10 s in all: no more points
        Assert.Equal(0f, score.progress, 4);
        Assert.False(unleash.IsListeningForActivity());
        Assert.InRange(score.value, 4990, 5000);
        Assert.Equal(score.value.ToString(), mHud.scoreLabel.text);

        PlayerLoop.RunSeconds(16.2f - Time.time); // the stop event at 80%
        Assert.Null(GameManager.Instance.phaseManager);
        Assert.Contains(mLog, l => l.StartsWith("finished memory with score " + score.value + ", "));
        Assert.False(mHud.levelEndGroup.activeSelf);
        PlayerLoop.RunSeconds(19.2f - Time.time); // one second before the path ends
        Assert.True(mHud.levelEndGroup.activeSelf);
        Assert.Empty(mErrors);
    }

    // Stopped within the path's last second, the phase shows the level end at once.
    [Fact]
    public void OnAShortPathTheLevelEndShowsAsThePhaseStops()
    {
        UnleashScene(4f);
        PlayerLoop.RunSeconds(3.1f);
        Assert.False(mHud.levelEndGroup.activeSelf);
        PlayerLoop.RunSeconds(0.2f);
        Assert.Null(GameManager.Instance.phaseManager);
        Assert.True(mHud.levelEndGroup.activeSelf);
        Assert.Empty(mErrors);
    }

    // The camera HUD pops each score burst as a "+points" label under its left holder.
    [Fact]
    public void ScoreBurstsPopAsNucleusScoresAndSmallGainsAddUpIntoOne()
    {
        var mode = GameOptions.preferredControlMode;
        GameOptions.preferredControlMode = Game.ControlMode.Camera;
        try
        {
            var hud = Inactive("HUD").AddComponent<CameraGameplayUI>();
            hud.nucleusScoreHolderLeft = new GameObject("Left").transform;
            hud.nucleusScoreHolderRight = new GameObject("Right").transform;
            var prefab = new GameObject("NucleusScore");
            prefab.transform.parent = Inactive("Prefabs").transform; // an asset, in no scene
            hud.nucleusScore = prefab.AddComponent<LimitedLifeSpan>();
            prefab.AddComponent<UILabel>();
            hud.gameObject.SetActive(true);
            new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            var unleash = new GameObject("Unleash").AddComponent<UnleashPhase>();
            unleash.minDisplayScore = 100;
            PlayerLoop.Frame();
            unleash.StartPhase();
            for (int i = 0; i < 30; ++i) { unleash.NotifyOfActivity(); PlayerLoop.Frame(); } // 8.33 points a frame
            Assert.Equal(250, GameManager.Instance.score.value); // 50 wait to add up
            Assert.Equal(new[] { "+100", "+100" }, hud.nucleusScoreHolderLeft.GetComponentsInChildren<UILabel>().Select(l => l.text));
            Assert.Empty(hud.nucleusScoreHolderRight.GetComponentsInChildren<UILabel>());
            Assert.Empty(mErrors);
        }
        finally { GameOptions.preferredControlMode = mode; }
    }

    static LaserSwarm Template()
    {
        var t = Inactive("LaserTemplate").AddComponent<LaserSwarm>();
        t.parentLaserMaterial = t.childLaserMaterial = new Material((Shader)null);
        t.gameObject.SetActive(true);
        return t;
    }

    // The finale's scene: two lasers in front of the camera, pulled in within 0.4 of the centre (the resistance
    // curve is below zero there; 0.01 a frame, less than a full stick moves them) and pushed out beyond; the phase
    // runs from 10% to 80% of the path and wants 2 s merged.
    static MergePhase MergeScene(float seconds = 10f)
    {
        var go = Inactive("Merge");
        var laser = go.AddComponent<MergeLaser>();
        laser.leftLaserTemplate = Template();
        laser.rightLaserTemplate = Template();
        laser.resistance = new AnimationCurve(new Keyframe(0f, -0.01f), new Keyframe(0.3f, -0.01f, 0f, 0.1f),
            new Keyframe(0.4f, 0f, 0.1f, 0.0133f), new Keyframe(1f, 0.008f, 0.0133f, 0.0133f));
        var phase = go.AddComponent<MergePhase>();
        phase.mergedDuration = 2f;
        phase.finalCameraAnim = Path(seconds, go, 0.1f, 0.8f);
        go.SetActive(true);
        phase.finalCameraAnim.gameObject.SetActive(true);
        return phase;
    }

    [Fact]
    public void BothSticksMergeTheLasersAndTheFinaleEndsTheGame()
    {
        mHud = Hud<ControllerGameplayUI>();
        var phase = MergeScene();
        var laser = phase.GetComponent<MergeLaser>();
        PlayerLoop.RegisterScene("credits", () => { });
        var exit = phase.finalCameraAnim.gameObject.AddComponent<SetSceneAtEndOfCameraPath>();
        exit.sceneName = "credits"; exit.fadeDelay = 9f;
        PlayerLoop.RunSeconds(1.5f);
        Assert.Same(phase, GameManager.Instance.phaseManager);
        Assert.False(laser.merged);

        NativeStub_SetGamepadJoystick(mPad, 0, 1f, 0f); // both lasers to the centre
        NativeStub_SetGamepadJoystick(mPad, 1, -1f, 0f);
        PlayerLoop.RunSeconds(2.5f);
        Assert.True(laser.merged);
        NativeStub_SetGamepadJoystick(mPad, 0, 0f, 0f); // sticks let go: the pull holds them
        NativeStub_SetGamepadJoystick(mPad, 1, 0f, 0f);
        PlayerLoop.RunSeconds(8.1f - Time.time); // past the stop at 80%
        Assert.True(laser.merged);
        Assert.Null(GameManager.Instance.phaseManager);
        Assert.False(GameManager.Instance.gameOver);
        Assert.True(SaveData.Current.GetActiveMemory().completed);
        PlayerLoop.RunSeconds(9.2f - Time.time); // the level end, a second before the path ends
        Assert.True(mHud.levelEndGroup.activeSelf);
        PlayerLoop.RunSeconds(1.2f);
        Assert.Equal("credits", Application.loadedLevelName);
        Assert.Empty(mErrors);
    }

    // Off target, a laser is pushed out by the resistance a second: from 0.5, by 0.5 a second, to 0.75 in half a second.
    [Fact]
    public void AnOffTargetLaserIsPushedOutAtTheResistancesPaceASecond()
    {
        MergeScene().GetComponent<MergeLaser>().resistance = AnimationCurve.EaseInOut(0f, 0.5f, 1f, 0.5f);
        PlayerLoop.RunSeconds(0.5f);
        float x = Object.FindObjectsOfType<LaserSwarm>().Max(s => s.position.x);
        Assert.Equal(0.75f, x - Camera.main.transform.position.x, 2);
    }

    [Fact]
    public void LasersLeftApartWhenThePhaseStopsMeanGameOver()
    {
        var phase = MergeScene();
        PlayerLoop.RunSeconds(8.1f);
        Assert.False(phase.GetComponent<MergeLaser>().merged);
        Assert.True(GameManager.Instance.gameOver);
        Assert.Contains("Game over!", mLog);
        Assert.Empty(mErrors);
    }

    // Once merged, a laser is held at the centre against its stick, whichever laser got there first.
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void TheMergedLasersHoldWhenTheStickOfTheOneThatArrivedFirstTurnsAway(int first)
    {
        var phase = MergeScene(16f);
        var laser = phase.GetComponent<MergeLaser>();
        PlayerLoop.RunSeconds(2f);
        NativeStub_SetGamepadJoystick(mPad, first, first == 0 ? 1f : -1f, 0f);
        PlayerLoop.RunSeconds(2.5f); // at the centre alone, waiting (under the 5 s timeout)
        Assert.Equal(1, laser.numOnTargetLasers);
        NativeStub_SetGamepadJoystick(mPad, 1 - first, first == 0 ? -1f : 1f, 0f);
        for (int i = 0; i < 180 && !laser.merged; ++i) PlayerLoop.Frame();
        Assert.True(laser.merged);
        NativeStub_SetGamepadJoystick(mPad, first, 0f, 1f);
        PlayerLoop.RunSeconds(12.9f - Time.time); // past the stop at 80%
        Assert.True(laser.merged);
        Assert.False(GameManager.Instance.gameOver);
        Assert.Empty(mErrors);
    }
}
