/*
 * Drives the atrophy platform layer end to end through xUnit facts. Each test starts it with
 * Begin, which runs Kernel.Begin, then Social.Begin with two leaderboard keys and two achievement
 * keys, then one PlayerLoop frame. It then steers the native side through the NativeStub_ entry
 * points and runs frames so that queued work and callbacks arrive. The constructor resets
 * PlayerLoop and points both the managed persistent data path and the native base folder at a
 * fresh temporary directory, so saves and unlocks survive an End and Begin inside one test but not
 * from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;
using atrophy;

// The platform layer (src/atrophy) over the atrophy_steam stand-in: Kernel.Begin, Social.Begin with keys, then frames.
public class PlatformTests : IDisposable
{
    /// <summary>
    /// Native hooks in atrophy_steam set the data folder, post kernel events, and connect,
    /// disconnect, change the user of, press buttons on and move sticks of gamepads; the tests run
    /// a PlayerLoop.Frame after each before checking the managed side.
    /// </summary>
    [DllImport("atrophy_steam")] static extern void NativeStub_SetBaseFolder(string path);
    [DllImport("atrophy_steam")] static extern void NativeStub_PostKernelEvent(int e);
    [DllImport("atrophy_steam")] static extern int NativeStub_ConnectGamepad(int type);
    [DllImport("atrophy_steam")] static extern void NativeStub_DisconnectGamepad(int index);
    [DllImport("atrophy_steam")] static extern void NativeStub_ChangeGamepadUser(int index);
    [DllImport("atrophy_steam")] static extern void NativeStub_SetGamepadButton(int index, int button, int value);
    [DllImport("atrophy_steam")] static extern void NativeStub_SetGamepadJoystick(int index, int stick, float x, float y);

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty temporary
    /// directory.
    /// </summary>
    readonly string mBase = Directory.CreateTempSubdirectory("platform").FullName;
    /// <summary>
    /// Every Unity log message received while subscribed, with errors prefixed by "ERROR " so that
    /// a test can check that none occurred.
    /// </summary>
    readonly List<string> mLog = new List<string>();
    /// <summary>
    /// Set by Begin and cleared by End, so Dispose ends the platform only when a test left it
    /// running, and never ends it twice.
    /// </summary>
    bool mBegun;

    public PlatformTests()
    {
        // Clears player loop state left over from an earlier test before this test's folder is
        // configured.
        PlayerLoop.Reset();
        // The managed and native sides share one folder, so a file saved through the platform can
        // be found on disk, and a file written to disk can be seen by the platform.
        PlayerLoop.persistentDataPath = mBase;
        NativeStub_SetBaseFolder(mBase);
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        // Social ends before Kernel, the same order End uses.
        if (mBegun) { atrophy.Social.End(); Kernel.End(); }
        // This frame runs while OnLog is still subscribed, so messages logged while ending are
        // still captured.
        PlayerLoop.Frame();
        Application.logMessageReceived -= OnLog;
        // Every slot up to Gamepad.maxConnected is disconnected, including unused ones, so no pad
        // carries over into the next test's native state.
        for (int i = 0; i < Gamepad.maxConnected; ++i) NativeStub_DisconnectGamepad(i);
        Directory.Delete(mBase, true);
    }

    void OnLog(string text, string stack, LogType type) { mLog.Add(type == LogType.Error ? "ERROR " + text : text); }

    /// <summary>
    /// The saveDir that Begin passes, under the base folder; the missing-file test writes a damaged
    /// .sav file here before Begin.
    /// </summary>
    string Folder { get { return Path.Combine(mBase, "Studio/Project"); } }

    User Begin()
    {
        // Kernel is begun before Social, the reverse of End's order. The order of the keys sets
        // the indexes in Leaderboard.list and Achievement.list, so list[1] is "1-2-easy" and
        // "allGates".
        Kernel.Begin(new KernelConfig { projectName = "Project", saveDir = "Studio/Project" });
        atrophy.Social.Begin(new SocialConfig {
            leaderboards = new LeaderboardKey[] { "1-1-easy", "1-2-easy" },
            achievements = new AchievementKey[] { "uncover1Memory", "allGates" } });
        mBegun = true;
        // Forcing a full collection and a finalizer pass before the first frame means that a
        // delegate the managed side does not hold would already be collected when the plugin first
        // uses it below.
        GC.Collect(); GC.WaitForPendingFinalizers(); // the plugin must still reach the callbacks it was given
        // The local user signs in during this first frame, so User.list[0] is read only after it.
        PlayerLoop.Frame();
        return User.list[0];
    }

    void End()
    {
        atrophy.Social.End(); // as GameManager.OnDestroy: Social, then Kernel; the host's Social.OnDestroy must not end it again
        Kernel.End();
        mBegun = false;
        // This frame runs between End and the next Begin, unlike the restart in
        // ASaveFileSavedComesBackAfterARestart, which begins again within the same frame.
        PlayerLoop.Frame();
    }

    [Fact]
    public void TheLocalUserSignsInOnTheFirstUpdate()
    {
        var user = Begin();
        Assert.NotNull(user);
        // The native side names the local user after the OS account and reports it as online with
        // a valid save device.
        Assert.Equal(Environment.UserName, user.name);
        Assert.True(user.isOnline && user.hasValidSaveDevice);
        Assert.Same(user, User.list[0]);
    }

    [Fact]
    public void ASaveFileSavedComesBackAfterARestart()
    {
        var user = Begin();
        var file = user.CreateSaveFileWithName("profile");
        file.title = "Project save data";
        file.description = "25% complete";
        file.data = new byte[] { 7, 0, 255, 42 };
        var saved = new List<SaveFile>();
        Action<SaveFile> onSave = saved.Add;
        SaveFile.OnSave += onSave;
        // SaveAsync only queues the write: isSaving is true right after it, and OnSave fires
        // during the next frame, once and for this file.
        Assert.True(file.SaveAsync());
        Assert.True(file.isSaving);
        PlayerLoop.Frame();
        SaveFile.OnSave -= onSave;
        Assert.Equal(new[] { file }, saved);
        Assert.True(file.existsOnDevice);

        atrophy.Social.End(); // and begun again within the frame, before the old host object goes
        Kernel.End();
        user = Begin();
        // After the restart the file is known again by name, but its data stays null until
        // LoadAsync completes on the next frame.
        file = user.GetSaveFileWithName("profile");
        Assert.Null(file.data);
        SaveFile loaded = null;
        Action<SaveFile> onLoad = f => loaded = f;
        SaveFile.OnLoad += onLoad;
        Assert.True(file.LoadAsync());
        PlayerLoop.Frame();
        SaveFile.OnLoad -= onLoad;
        Assert.Same(file, loaded);
        Assert.Equal(new byte[] { 7, 0, 255, 42 }, file.data);
        Assert.Equal("Project save data", file.title);
        Assert.Equal("25% complete", file.description);
        // Exactly one save file is listed, so the restart did not add a second profile.
        Assert.Equal(1, user.numSaveFiles);
    }

    [Fact]
    public void LoadsOfAMissingOrDamagedFileFailWithTheirErrors()
    {
        Directory.CreateDirectory(Folder);
        // The file exists before Begin, so the platform lists it as an existing save named
        // damaged; its two bytes are rejected as Corrupt.
        File.WriteAllBytes(Path.Combine(Folder, "damaged.sav"), new byte[] { 1, 2 });
        var user = Begin();
        var errors = new Dictionary<string, SaveFile.Error>();
        // Keyed by file name, so the two failures can be told apart whatever order they arrive in
        // within the frame.
        Action<SaveFile, SaveFile.Error> onFailure = (f, e) => errors[f.name] = e;
        SaveFile.OnLoadFailure += onFailure;
        Assert.Null(user.GetSaveFileWithName("missing"));
        // Creating a name puts no file on disk, so its load fails with Unknown, while the damaged
        // file that does exist fails with Corrupt.
        Assert.True(user.CreateSaveFileWithName("missing").LoadAsync());
        Assert.True(user.GetSaveFileWithName("damaged").LoadAsync());
        PlayerLoop.Frame();
        SaveFile.OnLoadFailure -= onFailure;
        Assert.Equal(SaveFile.Error.Unknown, errors["missing"]);
        Assert.Equal(SaveFile.Error.Corrupt, errors["damaged"]);
    }

    [Fact]
    public void APostedScoreComesBackRankedAndALowerOneIsRefused()
    {
        var user = Begin();
        var board = Leaderboard.list[1];
        Assert.Equal("1-2-easy", board.name);
        var posts = new List<Leaderboard.PostResult>();
        Leaderboard.GetResult got = null;
        // These handlers are assigned with = rather than added, so they replace any handler
        // already on this board.
        board.OnPostFinished = (lb, u, s, r) => posts.Add(r);
        board.OnGetFinished = (lb, r) => got = r;
        board.PostScoreAsync(user, 5000);
        PlayerLoop.Frame();
        // The lower post and the retrieval are queued in the same frame. The board keeps 5000,
        // reports Insufficient for 3000, and the unfiltered range 0 to 10 returns one entry ranked
        // 1.
        board.PostScoreAsync(user, 3000);
        board.RetrieveScoresAsync(Leaderboard.Filter.None, user, 0, 10);
        PlayerLoop.Frame();
        Assert.Equal(new[] { Leaderboard.PostResult.Success, Leaderboard.PostResult.Insufficient }, posts);
        var entry = Assert.Single(got.scores);
        Assert.Equal(1, entry.rank);
        Assert.Equal(5000, (int)entry.score);
        Assert.Equal(user.name, entry.userName);
    }

    [Fact]
    public void AnUnlockedAchievementStaysUnlocked()
    {
        var user = Begin();
        Assert.Equal("allGates", Achievement.list[1].name);
        Assert.False(user.HasUnlockedAchievement(Achievement.list[1]));
        // The unlock is kept by the native side across End and Begin, and only the named
        // achievement is affected.
        user.UnlockAchievement(Achievement.list[1]);
        End();
        user = Begin();
        Assert.True(user.HasUnlockedAchievement(Achievement.list[1]));
        Assert.False(user.HasUnlockedAchievement(Achievement.list[0]));
    }

    [Fact]
    public void APadButtonReachesOnButtonDownWithItsAliasAndTheStickReadsBack()
    {
        Begin();
        // The slot index returned is the one GetGamepadAt takes; the frame below makes the pad
        // visible to it.
        int index = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        PlayerLoop.Frame();
        var pad = Assert.IsType<XboxGamepad>(Gamepad.GetGamepadAt(index));
        // The alias is passed to the handler as its third argument: 0x10000000 is 268435456 in
        // decimal, and Start is button 8 in the expected string.
        pad.SetButtonAlias((int)XboxGamepad.ButtonIndex.Start, 0x10000000u);
        var downs = new List<string>();
        Gamepad.ButtonNotification onDown = (g, b, a) => downs.Add((g == pad) + " " + b + " " + a);
        Gamepad.OnButtonDown += onDown;
        try
        {
            NativeStub_SetGamepadButton(index, (int)XboxGamepad.ButtonIndex.Start, 255);
            NativeStub_SetGamepadJoystick(index, 1, 0.5f, -0.25f);
            // Two frames with Start held down still give a single button-down entry, so the event
            // is not raised again while the button stays pressed.
            PlayerLoop.Frame();
            PlayerLoop.Frame();
        }
        finally { Gamepad.OnButtonDown -= onDown; }
        Assert.Equal(new[] { "True 8 268435456" }, downs);
        Assert.Equal(new Vector2(0.5f, -0.25f), pad.GetJoystickAt(1));
    }

    [Fact]
    public void AUserChangeOnAPadReachesOnUserDidChange()
    {
        Begin();
        int index = NativeStub_ConnectGamepad((int)Gamepad.Type.Dualshock4);
        PlayerLoop.Frame();
        Gamepad changed = null;
        Action<Gamepad> onChange = g => changed = g;
        Gamepad.OnUserDidChange += onChange;
        // The user change is posted natively for the connected slot and reaches OnUserDidChange on
        // the next frame, carrying that pad.
        NativeStub_ChangeGamepadUser(index);
        PlayerLoop.Frame();
        Gamepad.OnUserDidChange -= onChange;
        Assert.Same(Gamepad.GetGamepadAt(index), changed);
    }

    [Fact]
    public void SocialBegunAgainAfterItsEndRunsOneServiceComponent()
    {
        Begin();
        atrophy.Social.End();
        // Begun again with an empty config, Social must leave exactly one component on the
        // kernel's GameObject, and that component must be the Instance.
        atrophy.Social.Begin(new SocialConfig());
        PlayerLoop.Frame();
        Assert.Same(atrophy.Social.Instance, Assert.Single(Kernel.GameObject.GetComponents<atrophy.Social>()));
    }

    [Fact]
    public void AWrappedValueComparedWithNullIsUnequal()
    {
        // The int converts to WrappedType<int> only by an explicit cast. Null compares correctly
        // on either side, and two wraps of 1 compare equal, so == compares the wrapped values.
        WrappedType<int> one = (WrappedType<int>)1, none = null;
        Assert.True(one != null && none == null && one == (WrappedType<int>)1 && none != one);
    }

    [Fact]
    public void OverlayChangesReachTheKernelEvents()
    {
        Begin();
        var seen = new List<string>();
        Action activate = () => seen.Add("on"), deactivate = () => seen.Add("off");
        Kernel.OnOverlayDidActivate += activate;
        Kernel.OnOverlayDidDeactivate += deactivate;
        // Both events are posted before a single frame, and the handlers see them in posting
        // order: activate, then deactivate.
        NativeStub_PostKernelEvent(0);
        NativeStub_PostKernelEvent(1);
        PlayerLoop.Frame();
        Kernel.OnOverlayDidActivate -= activate;
        Kernel.OnOverlayDidDeactivate -= deactivate;
        Assert.Equal(new[] { "on", "off" }, seen);
    }

    [Fact]
    public void TestSaveFileSavesLoadsAndDeletesWithItsKeys()
    {
        var go = new GameObject("TestSaveFile");
        // This test never calls Begin, so mBegun stays false and Dispose does not end the
        // platform; destroying the component's GameObject must leave Kernel.GameObject null
        // instead.
        go.AddComponent<TestSaveFile>();
        PlayerLoop.Frame();
        // GameTest.SaveFolder takes the captured log and the base folder to find where test.sav is
        // written.
        string path = Path.Combine(GameTest.SaveFolder(mLog, mBase), "test.sav");
        foreach (var key in new[] { KeyCode.S, KeyCode.L, KeyCode.D })
        {
            // Each key is held for one frame and released for one. S saves, L loads and D deletes,
            // in that order, so the file exists after S and is gone after D.
            PlayerLoop.PressKey(key);
            PlayerLoop.Frame();
            PlayerLoop.ReleaseKey(key);
            PlayerLoop.Frame();
            if (key == KeyCode.S) Assert.True(File.Exists(path));
        }
        Assert.False(File.Exists(path));
        UnityEngine.Object.Destroy(go);
        PlayerLoop.Frame();
        Assert.Contains("save successful: test", mLog);
        Assert.Contains("load successful: name test, title Hi I am a test, desc There once was a test.  He was killed by stress.", mLog);
        Assert.Contains("atrophy: deleted save file test", mLog);
        Assert.DoesNotContain(mLog, l => l.StartsWith("ERROR"));
        Assert.Null(Kernel.GameObject);
    }
}
