using System.Linq;
using UnityEngine;
using Xunit;

// Phases 2 and 3 of a memory with a gamepad: the lasers fly through gates (AssemblyPhase) and dodge walls
// (ChargePhase), steered by the sticks, along a straight camera path of 10 units a second.
public class GatePhaseTests : GameTest
{

    readonly int mPad = NativeStub_ConnectGamepad((int)atrophy.Gamepad.Type.Xbox);

    public GatePhaseTests()
    {
        Boot();
        // as the front menu leaves it after sign-in, and the collect phase after its molecules
        Game.primaryUser = atrophy.User.list[0];
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        GameManager.Instance.score.progress = 1f;
    }

    public override void Dispose()
    {
        NativeStub_DisconnectGamepad(mPad);
        Game.primaryUser = null;
        base.Dispose();
        SaveData.InvalidateCurrentSave();
    }

    static GameObject Inactive(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    // The scene's camera on its path; the laser rides under it. Beats: x, y = track position, z = frame.
    static T Memory<T>(float seconds, Vector3[] beats, System.Type beatType) where T : PlayerLaser
    {
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        var pathGo = Inactive("CameraPath");
        pathGo.AddComponent<CameraPath>().points = new[] { Vector3.zero, new Vector3(0f, 0f, 10f * seconds) };
        var anim = pathGo.AddComponent<CameraPathAnimator>();
        anim.useDuration = true; anim.rawPathDuration = seconds; anim.animationObject = cam.transform;

        var prefab = new GameObject("Gate");
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 1f);
        var beat = (Beat)prefab.AddComponent(beatType);
        var templateGo = Inactive("LaserTemplate");
        var template = templateGo.AddComponent<LaserSwarm>();
        template.parentLaserMaterial = template.childLaserMaterial = new Material((Shader)null);
        templateGo.SetActive(true);

        var go = Inactive(typeof(T).Name);
        go.transform.parent = cam.transform;
        go.AddComponent<SphereCollider>().radius = 0.1f;
        var layout = go.AddComponent<BeatLayout>();
        foreach (var b in beats) layout.beatList.Add(new BeatSpawnInfo { prefab = beat, frame = (int)b.z, position = b });
        var laser = go.AddComponent<T>();
        laser.positionPath = pathGo;
        laser.controllerLaserTemplate = template;
        laser.beatWindowMax.y = 3f; // a gamepad plays in the lower half, -1..1
        go.SetActive(true);
        pathGo.SetActive(true);
        prefab.SetActive(false); // a prefab is no scene object
        return laser;
    }

    static void Event(PlayerLaser laser, float percent, GameObject target, string method)
    {
        laser.positionPath.GetComponent<CameraPath>().eventList.points.Add(new CameraPathEvent { percent = percent, target = target, methodName = method });
    }

    // The charge scene, as a level holds it after a memory's gates: walls, started and stopped by its path.
    static ChargePhase ChargeScene(float seconds, params Vector3[] walls)
    {
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        var laser = Memory<ChargeLaser>(seconds, walls, typeof(Wall));
        var go = Inactive("ChargePhase");
        var phase = go.AddComponent<ChargePhase>();
        var anim = laser.GetPathAnimator();
        phase.memories.Add(new ChargePhase.MemoryConfig { cameraPath = anim, laserPath = anim, laser = (ChargeLaser)laser });
        Event(laser, 0.1f, go, "StartPhase");
        Event(laser, 0.9f, go, "StopPhase");
        go.SetActive(true);
        return phase;
    }

    static AssemblyPhase AssemblyScene(float seconds, params Vector3[] gates)
    {
        var laser = Memory<AssemblyLaser>(seconds, gates, typeof(Barrier));
        var go = Inactive("AssemblyPhase");
        var phase = go.AddComponent<AssemblyPhase>();
        phase.laser = (AssemblyLaser)laser;
        go.SetActive(true);
        return phase;
    }

    [Fact]
    public void TheLeftStickFliesALaserThroughAGateAndTheMemoryHandsOnToTheWalls()
    {
        PlayerLoop.RegisterScene("charge", () => ChargeScene(3f));
        var phase = AssemblyScene(4.5f, new Vector3(-0.5f, 0.8f, 80), new Vector3(0.5f, 0.8f, 110));
        var exit = phase.laser.positionPath.AddComponent<SetSceneAtEndOfCameraPath>();
        exit.sceneName = "charge"; exit.fadeDelay = 1f;
        NativeStub_SetGamepadJoystick(mPad, 0, 0f, 1f); // left laser up; the right one rests at the centre
        PlayerLoop.Frame();
        Assert.Same(phase, GameManager.Instance.phaseManager);

        PlayerLoop.RunSeconds(2.5f);
        var gates = phase.laser.beats.Cast<Gate>().ToArray();
        Assert.True(gates[0].targeted && gates[0].idle); // the left laser is lined up with the gate ahead
        PlayerLoop.RunSeconds(1.5f);
        Assert.True(gates[0].hit && gates[1].missed);
        var score = GameManager.Instance.score;
        Assert.Equal(1, score.numGatesHit);
        Assert.Equal(0.9f, score.progress, 4);
        Assert.Equal(1, SaveData.Current.GetActiveMemory().numAttempts);

        PlayerLoop.RunSeconds(0.6f); // the path ends: the next scene comes in, the gates' phase ends
        Assert.Equal("charge", Application.loadedLevelName);
        Assert.Contains("Phase 2: hit 1 / 2 gates", mLog);
        Assert.DoesNotContain("Game: unlocking achievement allGates", mLog);
        int stop = mLog.IndexOf("AssemblyPhase.StopPhase");
        Assert.True(stop >= 0 && mLog.IndexOf("GameManager: entering null phase, memory 1-1", stop) > stop);
        PlayerLoop.RunSeconds(0.5f);
        Assert.IsType<ChargePhase>(GameManager.Instance.phaseManager);
        Assert.Empty(mErrors);
    }

    // The gates' path stops the phase before the scene changes: the laser flies on with no phase.
    [Fact]
    public void AGatePhaseStoppedByItsPathRunsOnWithoutErrors()
    {
        var phase = AssemblyScene(4.5f, new Vector3(0f, 0f, 80));
        Event(phase.laser, 0.5f, phase.gameObject, "StopPhase");
        PlayerLoop.RunSeconds(3f);
        Assert.Contains("AssemblyPhase.StopPhase", mLog);
        Assert.Null(GameManager.Instance.phaseManager);
        Assert.Empty(mErrors);
    }

    // Another memory's entry that shares the active memory's laser path leaves it running; its own laser goes.
    [Fact]
    public void AnotherMemorysEntryKeepsThePathItSharesWithTheActiveOne()
    {
        var laser = Memory<ChargeLaser>(3f, new Vector3[0], typeof(Wall));
        var other = Memory<ChargeLaser>(3f, new Vector3[0], typeof(Wall));
        var go = Inactive("ChargePhase");
        var phase = go.AddComponent<ChargePhase>();
        var anim = laser.GetPathAnimator();
        phase.memories.Add(new ChargePhase.MemoryConfig { cameraPath = anim, laserPath = anim, laser = laser });
        phase.memories.Add(new ChargePhase.MemoryConfig { memory = { memoryIndex = 1 }, cameraPath = anim, laserPath = anim, laser = other });
        go.SetActive(true);
        Assert.True(anim.gameObject.activeSelf);
        Assert.False(other.gameObject.activeSelf);
    }

    // Each break keeps the laser's trail to fade out (7 s: 100 points of 0.07 s), then lets it go.
    [Fact]
    public void ABrokenLasersTrailsAreDroppedOnceFaded()
    {
        var swarm = Memory<ChargeLaser>(3f, new Vector3[0], typeof(Wall)).controllerLaserTemplate;
        for (int i = 0; i < 3; ++i)
        {
            swarm.updateLaserHeadPosition(Quaternion.identity, Vector3.forward);
            swarm.removeLaser();
            swarm.restoreLaser();
        }
        var old = (System.Collections.IList)typeof(LaserSwarm).GetField("oldMeshes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(swarm);
        PlayerLoop.RunSeconds(1f);
        Assert.Equal(3, old.Count);
        PlayerLoop.RunSeconds(6.5f);
        Assert.Empty(old);
    }

    // The stick up reaches the top of the lower half of the window (-1..3 here), at 1.
    [Fact]
    public void TheStickUpReachesTheTopOfTheWindowsLowerHalf()
    {
        AssemblyScene(4.5f);
        NativeStub_SetGamepadJoystick(mPad, 0, 0f, 1f);
        PlayerLoop.RunSeconds(2f);
        Assert.Equal(1f, Object.FindObjectsOfType<LaserSwarm>().Max(s => s.position.y), 1);
    }

    [Fact]
    public void TheRightLaserHitsAWallTheLeftStickDodgesAndThePhaseEnds()
    {
        var phase = ChargeScene(4.5f, new Vector3(-0.5f, 0f, 80), new Vector3(0.5f, 0f, 110));
        NativeStub_SetGamepadJoystick(mPad, 0, 0f, -1f); // left laser down, under the first wall
        PlayerLoop.RunSeconds(0.5f);
        Assert.Same(phase, GameManager.Instance.phaseManager); // started by its path

        PlayerLoop.RunSeconds(3.8f);
        var walls = phase.laser.beats.Cast<Gate>().ToArray();
        Assert.True(walls[0].missed && walls[1].hit);
        Assert.Equal(0.9f, GameManager.Instance.score.progress, 4);
        Assert.Null(GameManager.Instance.phaseManager); // stopped by its path: the end handling ran
        Assert.Contains("save successful", mLog.Skip(mLog.IndexOf("ChargePhase.StopPhase")));
        Assert.DoesNotContain("Game: unlocking achievement perfectPhase3", mLog);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void DodgingEveryWallIsAPerfectPhase3()
    {
        ChargeScene(4.5f, new Vector3(-0.5f, 0.8f, 80), new Vector3(0.5f, -0.8f, 110));
        PlayerLoop.RunSeconds(4.3f);
        Assert.Contains("Game: unlocking achievement perfectPhase3", mLog);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void AMissedGateEndsTheRunOnlyOnceProgressFallsBelowZero()
    {
        GameManager.Instance.score.progress = 0.1f;
        var phase = AssemblyScene(4.5f, new Vector3(0f, 0.8f, 80), new Vector3(0f, 0.8f, 110));
        PlayerLoop.RunSeconds(3.2f);
        Assert.True(((Gate)phase.laser.beats[0]).missed);
        Assert.Equal(0f, GameManager.Instance.score.progress);
        Assert.False(GameManager.Instance.gameOver);
        PlayerLoop.RunSeconds(1f);
        Assert.True(GameManager.Instance.gameOver);
        Assert.Contains("Game over!", mLog);
        Assert.Empty(mErrors);
    }

    // Box.IntersectWithRay in the gate's own space, the box grown by the laser's radius.
    [Fact]
    public void AGateCountsTheLaserStepThatCrossesItsGrownBox()
    {
        var go = new GameObject("Gate");
        go.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.6f, 1f);
        var gate = go.AddComponent<Barrier>();
        go.transform.position = new Vector3(0f, 0f, 10f);
        go.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // 1 wide along x now, 0.6 deep
        Vector3 from = new Vector3(0.45f, 0f, 5f), to = new Vector3(0.45f, 0f, 15f);
        Assert.True(gate.Raycast(from, to, 0.1f));
        Assert.False(gate.Raycast(from, new Vector3(0.45f, 0f, 9.5f), 0.1f)); // stops short
        Assert.False(gate.Raycast(from + Vector3.right * 0.2f, to + Vector3.right * 0.2f, 0.1f)); // passes beside
        Assert.True(gate.Raycast(from + Vector3.right * 0.2f, to + Vector3.right * 0.2f, 0.2f)); // a thicker laser grazes it
        Assert.True(gate.HitTest(new Vector3(0.55f, 0f, 10.2f), 0.1f));
        Assert.False(gate.HitTest(new Vector3(0f, 0f, 10.45f), 0.1f));
    }
}
