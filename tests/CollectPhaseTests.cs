/*
 * Play builds what phase 1 needs under inactive roots, wires the references and activates the
 * roots together, so the components start with every field set. Tests then step frames until the
 * laser's path frame reaches a molecule's frame. There they press with a simulated Xbox pad or
 * touch the region with a fake 80x60 depth camera, and check score, labels, effects and log lines.
 * Dispose disconnects any pad, restores the control mode, runs the base cleanup, drops the save,
 * and disconnects the camera last.
 */
using System.IO;
using System.Linq;
using atrophy;
using ParticlePlayground;
using UnityEngine;
using Xunit;

// Phase 1 of a memory: molecules come along the camera path on the beat, the collect buttons with the
// stick on their region (or a hand there, with the depth camera) take them; success or failure ends it.
public class CollectPhaseTests : GameTest
{

    /// <summary>
    /// Press scales these to stick values of ±0.7, and Touch maps top-left to depth pixel (20, 15).
    /// </summary>
    static readonly Vector2 kTopLeft = new Vector2(-0.5f, 0.5f), kTopRight = new Vector2(0.5f, 0.5f);
    const int kFirst = 72, kSecond = 88;   // path frames (16 a beat): the first ones a countdown can bring in
    /// <summary>
    /// A value of -1 means no pad, since only controller play connects one.
    /// </summary>
    int mPad = -1;
    bool mCamera;
    Game.ControlMode mSavedMode;
    CollectLaser mLaser;
    GameplayUI mHud;
    EffectsUIManager mFx;

    public override void Dispose()
    {
        if (mPad >= 0) NativeStub_DisconnectGamepad(mPad);
        if (mCamera) GameOptions.preferredControlMode = mSavedMode;
        base.Dispose();
        SaveData.InvalidateCurrentSave();
        if (mCamera) RealSenseHost.Disconnect();
    }

    static GameObject Inactive(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        // A root object is made inactive, while a child stays active itself and only waits for its
        // root to be activated.
        if (parent) go.transform.parent = parent.transform; else go.SetActive(false);
        return go;
    }

    static T Part<T>(GameObject parent, string name) where T : Component { return Inactive(name, parent).AddComponent<T>(); }

    // What a memory's track scene holds for phase 1: camera on the path, HUD, timing bursts, laser with its
    // beat layout (molecules at path frames, 16 per beat), the phase.
    void Play(bool camera, int required, int[] frames, bool oneRegion = false)
    {
        // The assignment sets mCamera, so Dispose knows whether to restore the mode and disconnect
        // the camera.
        if (mCamera = camera)
        {
            mSavedMode = GameOptions.preferredControlMode;
            GameOptions.preferredControlMode = Game.ControlMode.Camera;
            RealSenseHost.Connect(80, 60);
        }
        Boot();
        // A current save is needed for the records that a successful phase writes.
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        if (!camera) mPad = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        PlayerLoop.Frame();

        var prefabs = Inactive("Prefabs");
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        var fx = Inactive("EffectsUI");
        mFx = fx.AddComponent<EffectsUIManager>();
        mFx.goodTiming = Part<PlaygroundParticlesC>(fx, "good");
        mFx.greatTiming = Part<PlaygroundParticlesC>(fx, "great");
        mFx.perfectTiming = Part<PlaygroundParticlesC>(fx, "perfect");
        // The bursts start off so that a test can see which timing bursts turned on.
        mFx.goodTiming.emit = mFx.greatTiming.emit = mFx.perfectTiming.emit = false;

        var hud = Inactive("HUD");
        // The HUD class depends on the control mode, but the fields wired below are the same for
        // both.
        mHud = camera ? (GameplayUI)hud.AddComponent<CameraGameplayUI>() : hud.AddComponent<ControllerGameplayUI>();
        mHud.scoreLabel = Part<UILabel>(hud, "score");
        mHud.numMoleculesLabel = Part<UILabel>(hud, "molecules");
        mHud.startLabelsGroup = Inactive("start", hud);
        mHud.phase1SuccessGroup = Inactive("success", hud);
        mHud.phase1FailureGroup = Inactive("failure", hud);
        mHud.hudGroup = Inactive("hud", hud);
        mHud.collectTutorialGroup = Inactive("tutorial", hud);
        mHud.timingLabelHolder = Inactive("timing", hud).transform;
        mHud.goodLabel = Part<LimitedLifeSpan>(prefabs, "Good");
        mHud.perfectLabel = Part<LimitedLifeSpan>(prefabs, "Perfect");

        var path = Inactive("Path");
        path.AddComponent<CameraPath>().points = new[] { Vector3.zero, new Vector3(0, 0, 100) };
        var anim = path.AddComponent<CameraPathAnimator>();
        anim.animationObject = cam.transform;
        // Looping restarts the path, which is what lets a failed phase try again.
        anim.animationMode = CameraPathAnimator.animationModes.loop;
        anim.useDuration = true;   // 12 beats, 192 path frames
        anim.durationUnit = CameraPathAnimator.TimeUnit.Beats;
        anim.rawPathDuration = 12;

        var swarm = Part<LaserSwarm>(prefabs, "Swarm");
        swarm.parentLaserMaterial = swarm.childLaserMaterial = new Material(Shader.Find("Unlit/Transparent"));
        var molecule = Part<Molecule>(prefabs, "Molecule");

        var laser = Inactive("Laser");
        laser.tag = "Player";
        mLaser = laser.AddComponent<CollectLaser>();
        mLaser.positionPath = path;
        mLaser.controllerLaserTemplate = mLaser.cameraLaserTemplate = swarm;
        var layout = laser.AddComponent<BeatLayout>();
        if (camera) layout.controlMask = Game.ControlMask.Camera;
        // The same count is set for every difficulty, so the result does not depend on the
        // difficulty option.
        layout.numBeatsRequiredToAdvanceEasy = layout.numBeatsRequiredToAdvanceMedium = layout.numBeatsRequiredToAdvanceHard = required;
        for (int i = 0; i < frames.Length; ++i)
            layout.beatList.Add(new BeatSpawnInfo { prefab = molecule, frame = frames[i], position = oneRegion || i % 2 == 0 ? kTopLeft : kTopRight });

        var phase = Inactive("Phase");
        phase.AddComponent<CollectPhase>().memories.Add(new CollectPhase.MemoryExit { levelName = "memTrack_test" });

        // The roots are activated together only after every reference has been set.
        foreach (var go in new[] { fx, hud, path, laser, phase }) go.SetActive(true);
        PlayerLoop.Frame();
    }

    // A hand comes nearer than the depth threshold over the region for a frame (a depth button), then goes.
    void Touch(Vector2 region)
    {
        var far = Enumerable.Repeat((ushort)1000, 80 * 60).ToArray();
        var depth = (ushort[])far.Clone();
        // A far frame first makes sure the hand arrives new rather than as one held from before.
        RealSenseHost.ServeFrame(far);
        PlayerLoop.Frame();
        int cx = (int)((region.x + 1f) * 40f), cy = (int)((1f - region.y) * 30f);
        // The 4x4 block covers rows and columns c-2 to c+1 at 300 mm, far nearer than the 1000 mm
        // background.
        for (int y = cy - 2; y < cy + 2; ++y)
            for (int x = cx - 2; x < cx + 2; ++x) depth[y * 80 + x] = 300;
        RealSenseHost.ServeFrame(depth);
        PlayerLoop.Frame();
        RealSenseHost.ServeFrame(far);
        PlayerLoop.Frame();
    }

    float pathFrame { get { return mLaser.GetPathCurrentFrame(); } }

    /// <summary>
    /// The loop stops after 3000 frames even if the path never reaches the target frame.
    /// </summary>
    void RunToPathFrame(float frame) { for (int i = 0; i < 3000 && pathFrame < frame; ++i) PlayerLoop.Frame(); }
    /// <summary>
    /// This stops on the first frame whose path frame is lower than the one before, which means the
    /// path has wrapped back to its start.
    /// </summary>
    void RunToNextLoop() { for (float last = -1f; pathFrame >= last; PlayerLoop.Frame()) last = pathFrame; }

    // Stick on the region, collect button down for a frame, then up.
    void Press(int laser, Vector2 region)
    {
        // Laser 0 uses the left shoulder and laser 1 the right one; the stick index is the laser
        // number.
        int button = (int)(laser == 0 ? XboxGamepad.ButtonIndex.LeftShoulder : XboxGamepad.ButtonIndex.RightShoulder);
        NativeStub_SetGamepadJoystick(mPad, laser, region.x * 1.4f, region.y * 1.4f);
        NativeStub_SetGamepadButton(mPad, button, 255);
        // The button is held for two frames and released on a third, so a press takes three frames
        // in all.
        PlayerLoop.Frames(2);
        NativeStub_SetGamepadButton(mPad, button, 0);
        PlayerLoop.Frame();
    }

    /// <summary>
    /// Spawned labels are counted by name prefix, because clones get a suffix after the prefab's
    /// name.
    /// </summary>
    int NumTimingLabels(string name) { return mHud.timingLabelHolder.Cast<Transform>().Count(t => t.name.StartsWith(name)); }

    [Fact]
    public void MoleculesCollectedOnTheBeatScoreAndThePhaseSucceedsIntoTheMemory()
    {
        Play(false, 2, new[] { kFirst, kSecond });
        var built = false;
        PlayerLoop.RegisterScene("memTrack_test", () => built = true);
        Molecule first = (Molecule)mLaser.beats[0], second = (Molecule)mLaser.beats[1];
        Assert.True(mHud.collectTutorialGroup.activeSelf);
        Assert.False(first.IsActive());   // hidden until it comes within the countdown

        // 64 path frames is four beats before the molecule.
        RunToPathFrame(kFirst - 64);
        Assert.True(first.IsActive());
        RunToPathFrame(kFirst);
        Press(0, kTopLeft);
        Assert.True(first.collected);
        Assert.Equal("1", mHud.numMoleculesLabel.text);
        // A press exactly on the molecule's frame scores a perfect, worth 10 points.
        Assert.Equal("10", mHud.scoreLabel.text);
        Assert.Equal(1, NumTimingLabels("Perfect"));
        Assert.True(mFx.perfectTiming.emit);
        Assert.Single(Object.FindObjectsOfType<ChildLaser>(), c => !c.idle);   // one child laser flew to it

        RunToPathFrame(kSecond);
        Press(1, kTopRight);
        Assert.Equal("20", mHud.scoreLabel.text);
        // After the last molecule passes, the phase reports collected against required and shows
        // success.
        PlayerLoop.RunSeconds(1.2f);
        Assert.Contains("passed last molecule; 2 / 2", mLog);
        Assert.True(mHud.phase1SuccessGroup.activeSelf);
        Assert.False(mHud.hudGroup.activeSelf);

        // after the success screen: fade out, the memory's scene loads, phase 1's records are saved
        PlayerLoop.RunSeconds(7f);
        Assert.Contains("memory activated!  loading memTrack_test(1-1)", mLog);
        Assert.True(built && Application.loadedLevelName == "memTrack_test");
        Assert.True(SaveData.Current.GetActiveMemory().perfectPhase1);
        Assert.Equal(20ul, SaveData.Current.GetActiveLevel().maxScore);
        // Controller play writes its save as controller.sav in the test's base folder.
        Assert.True(File.Exists(Path.Combine(mBase, "controller.sav")));
        Assert.Null(GameManager.Instance.phaseManager);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void AMissBreaksTheChainTooFewFailAndTheNextLoopRetries()
    {
        Play(false, 2, new[] { kFirst, kSecond });
        Molecule first = (Molecule)mLaser.beats[0], second = (Molecule)mLaser.beats[1];
        RunToPathFrame(kFirst);
        Press(0, kTopLeft);
        // 2.2 s lets the second molecule pass without a press, which leaves one of the two
        // required.
        PlayerLoop.RunSeconds(2.2f);   // the second one goes by
        Assert.False(second.collected || second.collectable);
        Assert.False(GameManager.Instance.score.perfectMemory);
        Assert.Contains("passed last molecule; 1 / 2", mLog);
        Assert.True(mHud.phase1FailureGroup.activeSelf);
        Assert.False(mHud.hudGroup.activeSelf);
        Assert.True(mHud.startLabelsGroup.activeSelf);   // under 2 s of path left: the countdown to the retry

        // the path loops: the phase starts over with the molecules back
        RunToNextLoop();
        RunToPathFrame(kFirst);
        Assert.True(mHud.hudGroup.activeSelf && !mHud.phase1FailureGroup.activeSelf);
        Assert.True(first.IsActive() && !first.collected);
        Press(0, kTopLeft);
        RunToPathFrame(kSecond);
        Press(1, kTopRight);
        Assert.Equal("20", mHud.scoreLabel.text);
        PlayerLoop.RunSeconds(1.2f);
        Assert.True(mHud.phase1SuccessGroup.activeSelf);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void OnlyAPressInTheMoleculesRegionAndWindowTakesItAndTimingSetsThePoints()
    {
        // A single molecule is required, and the next press in the window decides the result.
        Play(false, 1, new[] { kFirst });
        var molecule = (Molecule)mLaser.beats[0];
        // Twelve frames early is outside the window, so the laser only shoots at the region.
        RunToPathFrame(kFirst - 12);
        Press(0, kTopLeft);   // too early: the laser shoots at the region and comes back
        Assert.Single(Object.FindObjectsOfType<ChildLaser>(), c => !c.idle);
        // Eight frames early is inside the window, but top-right is the wrong region, so nothing
        // is taken and the score stays at 0.
        RunToPathFrame(kFirst - 8);
        Press(0, kTopRight);   // in time, wrong region
        Assert.False(molecule.collected);
        Assert.Equal("0", mHud.scoreLabel.text);

        Press(0, kTopLeft);   // 5 to 8 frames early: good
        Assert.True(molecule.collected);
        Assert.Equal(1, NumTimingLabels("Good"));
        Assert.True(mFx.goodTiming.emit && !mFx.perfectTiming.emit);
        // A good hit scores fewer points than the 10 given for a perfect.
        Assert.InRange(int.Parse(mHud.scoreLabel.text), 2, 5);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void WithTheDepthCameraAHandInTheRegionCollectsAndLocksTheRegionForABeat()
    {
        // Two molecules half a beat (8 frames) apart are both placed top-left, in camera play.
        Play(true, 1, new[] { kFirst, kFirst + 8 }, true);
        Molecule first = (Molecule)mLaser.beats[0], second = (Molecule)mLaser.beats[1];
        RunToPathFrame(kFirst);
        Touch(kTopLeft);
        Assert.True(first.collected);
        Assert.Equal(1, NumTimingLabels("Perfect"));
        RunToPathFrame(kFirst + 8);
        Touch(kTopLeft);   // in time, but under a beat after the last collect there
        Assert.False(second.collected);
        Assert.Empty(mErrors);
    }
}
