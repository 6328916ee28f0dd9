/*
 * Plays the front menu in controller mode through a virtual Xbox pad and the PlayerLoop stub. Each
 * test connects a pad, registers builder delegates for the front scene, a level scene or the
 * credits, and enters the menu from boot, from the pause menu, or from a scene's end path.
 * BuildFrontScene wires the menu tree while its root is inactive, activates it afterwards, and
 * keeps references in fields that the assertions read. The constructor and Dispose set and restore
 * the global options, drop the current save and primary user, and disconnect the pad, so that no
 * state carries from one test to the next.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using atrophy;
using Pad = atrophy.XboxGamepad.ButtonIndex;

// The front menu in controller mode: the front scene as it holds its objects, driven by a virtual Xbox pad.
public class FrontMenuTests : GameTest
{

    /// <summary>
    /// Read at construction, before the constructor overrides the options, and written back in
    /// Dispose.
    /// </summary>
    readonly Game.ControlMode mMode = GameOptions.preferredControlMode;
    readonly bool mIntro = GameOptions.introMovie;
    /// <summary>
    /// Stays −1 until a test connects a pad; Dispose disconnects it only in that case.
    /// </summary>
    int mPad = -1;
    FrontMenu mFront;
    ControllerMainMenu mMenu;
    RingMenu mLevels;
    readonly List<RingMenu> mMemories = new List<RingMenu>();
    /// <summary>
    /// Filled by BuildLevel2, one path for each of level 2's four memories, in memory order.
    /// </summary>
    readonly List<CameraPathAnimator> mPaths = new List<CameraPathAnimator>();
    GameObject mHint, mTeaser;
    FrontMenuStateController mState;
    ScoresMenu mScores;
    readonly List<ScoreRow> mRows = new List<ScoreRow>();

    public FrontMenuTests()
    {
        // Empties every pad slot, so the pad a test connects later is the only one present.
        for (int i = 0; i < Gamepad.maxConnected; ++i) NativeStub_DisconnectGamepad(i);
        GameOptions.preferredControlMode = Game.ControlMode.Controller;
        GameOptions.introMovie = true;
        // Each test starts with no current save and no signed-in user.
        SaveData.InvalidateCurrentSave();
        Game.primaryUser = null;
    }

    public override void Dispose()
    {
        GameOptions.preferredControlMode = mMode;
        GameOptions.introMovie = mIntro;
        base.Dispose();
        if (mPad >= 0) NativeStub_DisconnectGamepad(mPad);
        SaveData.InvalidateCurrentSave();
        Game.primaryUser = null;
    }

    /// <summary>
    /// CreditsMenu is reached by reflection through FrontMenu's assembly. Its static source field
    /// is set by the credits test to choose the menu that skipped credits return to, and its
    /// declaring type is used to add the component in credits scenes.
    /// </summary>
    static readonly System.Reflection.FieldInfo sCreditsSource = typeof(FrontMenu).Assembly.GetType("CreditsMenu").GetField("source");

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static T Child<T>(GameObject parent, string name) where T : Component { return Child(parent, name).AddComponent<T>(); }

    // icon i at -i * 360 / n degrees around the ring's y axis
    static RingMenu Ring(string name, int icons)
    {
        var ring = new GameObject(name).AddComponent<RingMenu>();
        for (int i = 0; i < icons; ++i)
        {
            ring.icons.Add(Child(ring.gameObject, "icon " + i));
            // Each icon sits 2 units from the ring's centre. Icon 0 starts at (0, 0, −2), the spot
            // the boot test expects the selected icon to be turned to.
            ring.icons[i].transform.localPosition = Quaternion.Euler(0f, -i * 360f / icons, 0f) * new Vector3(0f, 0f, -2f);
        }
        return ring;
    }

    static CameraPathAnimator Path(string name, float seconds, Transform animated)
    {
        var go = new GameObject(name);
        go.AddComponent<CameraPath>().points = new[] { Vector3.zero, new Vector3(0f, 1f, -10f) };
        var path = go.AddComponent<CameraPathAnimator>();
        // Paths do not start by themselves; the code under test starts them, and EndPath turns
        // playOnStart on.
        path.playOnStart = false; path.useDuration = true; path.rawPathDuration = seconds;
        path.animationObject = animated;
        return path;
    }

    // The front scene: bootstrap, camera, GUI sounds, rings, the menu tree (woken once wired), intro and idle paths.
    void BuildFrontScene()
    {
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var sfx = new GameObject("GUISFXManager");
        // Inactive while its template source is assigned, so that Awake sees the template.
        sfx.SetActive(false);
        sfx.AddComponent<GUISFXManager>().templateGUISFXSource = new GameObject("template").AddComponent<AudioSource>();
        sfx.SetActive(true);
        mLevels = Ring("LevelRing", 3);
        mMemories.Clear(); mRows.Clear();   // a scene loaded again
        for (int i = 0; i < 3; ++i) mMemories.Add(Ring("MemoryRing" + (i + 1), 4));

        var root = new GameObject("FrontMenu");
        root.SetActive(false);
        mFront = root.AddComponent<FrontMenu>();
        mFront.startMenuGroup = Child(root, "StartMenu");
        GameObject main = mFront.mainMenuGroup = Child<TweenAlpha>(root, "MainMenu").gameObject;
        mFront.optionsModal = Child<UIWidget>(root, "Options");
        mFront.scoresModal = Child<UIWidget>(root, "Scores");
        // Three rows, each with its rank label on the row object and its name and score labels on
        // children; Row reads them back.
        mScores = mFront.scoresModal.gameObject.AddComponent<ScoresMenu>();
        for (int i = 0; i < 3; ++i)
        {
            var row = Child<ScoreRow>(mScores.gameObject, "Row" + i);
            row.rank = row.gameObject.AddComponent<UILabel>();
            row.name = Child<UILabel>(row.gameObject, "Name");
            row.score = Child<UILabel>(row.gameObject, "Score");
            mRows.Add(row);
        }
        mFront.usernameLabel = Child<UILabel>(root, "Username");
        mFront.activeViewpoint = Child(root, "Viewpoint").transform;
        mFront.activeFocalPoint = Child(root, "FocalPoint").transform;
        // A 20 s idle path that moves the main camera, which the idle test expects to start after
        // a wait in the menu.
        mFront.idleCamPaths.Add(Path("IdleCamPath", 20f, cam.transform));

        mMenu = mFront.controllerMainMenu = Child<ControllerMainMenu>(main, "ControllerMainMenu");
        GameObject m = mMenu.gameObject, scores;
        mMenu.selectedGroup = Child(m, "Selected");
        mMenu.scoresIcon = Child(m, "ScoresIcon");
        mMenu.lockedIcon = Child<UISprite>(m, "Locked");
        mMenu.backButton = Child(m, "Back");
        mMenu.quitButton = Child(m, "Quit");
        mMenu.memScoresGroup = scores = Child(mMenu.selectedGroup, "MemScores");
        mMenu.scoreLabel = Child<UILabel>(scores, "Score");
        mMenu.percentLabel = Child<UILabel>(scores, "Percent");
        mMenu.oneStar = Child<UISprite>(scores, "1");
        mMenu.twoStars = Child<UISprite>(scores, "2");
        mMenu.threeStars = Child<UISprite>(scores, "3");
        mMenu.levelMenu = mLevels;
        // One memory ring for each of the three levels, each with four icons.
        mMenu.memoryMenus.AddRange(mMemories);

        // a first-play hint, and a teaser shown once level 2 is open
        mHint = Shown(root, DeactivateOnAwake.Condition.AnyMemoryCompleted, true);
        // Both objects are listed in the menu tree's root, so their conditions are checked when
        // the root wakes.
        mTeaser = Shown(root, DeactivateOnAwake.Condition.LevelUnlocked, false);
        root.SetActive(true);

        mState = new GameObject("FrontMenuStateController").AddComponent<FrontMenuStateController>();
        // The 2 s intro is why tests wait 2.1 s after a boot entry before the start menu appears.
        mState.introCutscene = Path("IntroCutscene", 2f, cam.transform);
    }

    static GameObject Shown(GameObject root, DeactivateOnAwake.Condition when, bool invert)
    {
        // Named after its condition. levelIndex 1 is the second level, since memory pairs also
        // count from zero. invert flips the result, so the hint stays only while no memory is
        // completed.
        var d = Child<DeactivateOnAwake>(root, when.ToString());
        d.activeWhen = when; d.invert = invert; d.levelIndex = 1;
        return d.gameObject;
    }

    // Level 2's scene: its bootstrap and a camera path per memory.
    void BuildLevel2()
    {
        new GameObject("MakeGameManager").AddComponent<MakeGameManager>();
        var go = new GameObject("MemoryCamPathSelector");
        // Inactive while the memory pairs are added, so the selector sees all four when it wakes.
        go.SetActive(false);
        var selector = go.AddComponent<MemoryCamPathSelector>();
        for (int i = 0; i < 4; ++i)
        {
            mPaths.Add(Path("path 2-" + (i + 1), 30f, null));
            var pair = new MemoryCamPathSelector.MemoryCamPathPair { path = mPaths[i] };
            // Each pair is keyed by a zero-based level and memory; the boot test expects only the
            // path for memory index 1 to play.
            pair.memory.levelIndex = 1; pair.memory.memoryIndex = i;
            selector.memoryPaths.Add(pair);
        }
        go.SetActive(true);
    }

    void Press(Pad button)
    {
        // Held for two frames and released for two, so the menu sees both the press and the
        // release before the next step.
        NativeStub_SetGamepadButton(mPad, (int)button, 255);
        PlayerLoop.Frames(2);
        NativeStub_SetGamepadButton(mPad, (int)button, 0);
        PlayerLoop.Frames(2);
    }

    static void Key(KeyCode key)
    {
        PlayerLoop.PressKey(key);
        PlayerLoop.Frame();
        PlayerLoop.ReleaseKey(key);
        PlayerLoop.Frame();
    }

    // A pad plugged in, then the front scene loaded as the calibration screen (boot) or the pause menu loads it.
    void Enter(FrontMenu.Source source)
    {
        mPad = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        PlayerLoop.RegisterScene("frontMenu", BuildFrontScene);
        // The callback lets the loaded scene activate, and five frames let it load and wake.
        FrontMenu.StartLoading(source, () => GameManager.Instance.AllowSceneActivation(true));
        PlayerLoop.Frames(5);
    }

    void EnterLevelMenu()
    {
        Enter(FrontMenu.Source.Boot);
        // Waits out the 2 s intro; A then signs in the pad's user and opens the level ring.
        PlayerLoop.RunSeconds(2.1f);
        Press(Pad.A);
    }

    // The platform user's save: level 1 done on easy, memory 2-1 on the current difficulty.
    static void SaveProgress()
    {
        // Saved under the platform user, then the user and current save are dropped, so that tests
        // load from disk.
        Game.primaryUser = User.list[0];
        SaveData save = SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        foreach (MemorySaveData m in save.GetGameData(Game.Difficulty.Easy).levels[0].memories) m.completed = true;
        // These values appear later as "4321" and "70%" when memory 2-1 is selected.
        MemorySaveData done = save.currentGame.levels[1].memories[0];
        done.completed = true; done.maxScore = 4321; done.maxPercent = 0.7f;
        Assert.True(save.Save());
        Game.primaryUser = null;
        SaveData.InvalidateCurrentSave();
    }

    [Fact]
    public void BootPlaysTheIntroThenThePadSignsInAndPicksAMemoryThatLoadsItsLevel()
    {
        Boot();
        SaveProgress();
        Enter(FrontMenu.Source.Boot);
        // A boot entry starts in the intro, with the start menu still hidden.
        Assert.True(mState.watchingIntroCutscene && !mFront.startMenuGroup.activeSelf);
        PlayerLoop.RunSeconds(2.1f);
        Assert.True(mFront.startMenuGroup.activeSelf);

        Press(Pad.A);
        Assert.Same(User.list[0], Game.primaryUser);
        Assert.Equal(Game.primaryUser.name, mFront.usernameLabel.text);
        // A completed memory hides the hint, and the completed first level opens level 2, which
        // shows the teaser.
        Assert.True(mLevels.gameObject.activeSelf && !mHint.activeSelf && mTeaser.activeSelf);
        Press(Pad.Right);
        Assert.Equal(1, mLevels.selectedIndex);
        PlayerLoop.RunSeconds(1f); // the ring turns the selected icon to the front
        Assert.True(Vector3.Distance(new Vector3(0f, 0f, -2f), mLevels.selectedIcon.transform.position) < 0.05f);
        Press(Pad.A);
        Assert.True(mMemories[1].gameObject.activeSelf);
        Assert.Equal("4321", mMenu.scoreLabel.text);
        Assert.Equal("70%", mMenu.percentLabel.text);

        PlayerLoop.RegisterScene("mainTrack_02", BuildLevel2);
        // Keyboard and pad steps mix: the right arrow moves to memory 2-2 before A starts loading
        // it.
        Key(KeyCode.RightArrow);
        Press(Pad.A);
        Assert.True(HudManager.Instance.transition.visible);
        PlayerLoop.RunSeconds(1.5f);
        Assert.Equal("mainTrack_02 1-1", Application.loadedLevelName + " " + GameManager.Instance.levelIndex + "-" + GameManager.Instance.memoryIndex);
        Assert.Equal(MusicChoice.kLevel2Main, MusicManager.Instance.cued.choice);
        // Only the path paired with memory index 1 plays.
        Assert.Equal(new[] { false, true, false, false }, mPaths.ConvertAll(p => p.isPlaying));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void WithoutASaveLockedEntriesDoNotAdvanceAndCancelGoesBackThenAsksToQuit()
    {
        Boot();
        EnterLevelMenu();
        // With no save on disk, the menu uses a save named "controller".
        Assert.Equal("controller", SaveData.Current.name);
        Assert.True(mHint.activeSelf && !mTeaser.activeSelf);
        Press(Pad.Right);
        // Level 2 is locked in this save, so the lock icon shows and neither A nor Return opens
        // its ring.
        Assert.True(mMenu.lockedIcon.gameObject.activeSelf && !mMenu.selectedGroup.activeSelf);
        Press(Pad.A);
        Key(KeyCode.Return);
        Assert.True(mLevels.gameObject.activeSelf);

        Press(Pad.Left);
        Press(Pad.A);
        Assert.True(mMemories[0].gameObject.activeSelf && mMenu.backButton.activeSelf);
        // Left from icon 0 wraps to icon 3 on a four-icon ring.
        Key(KeyCode.LeftArrow);
        Assert.Equal(3, mMemories[0].selectedIndex);
        Assert.True(mMemories[0].IsLocked(3) && mMenu.lockedIcon.gameObject.activeSelf);

        Press(Pad.B);
        // B steps back to the level ring without asking anything; Escape there opens the quit
        // confirmation.
        Assert.True(mLevels.gameObject.activeSelf && !GameManager.Instance.overlay.visible);
        Key(KeyCode.Escape);
        Assert.Equal("Quit the game?", GameManager.Instance.overlay.confirmLabel.text);
        Assert.True(GameManager.Instance.overlay.visible);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void IdleMenuPlaysACameraPathAndTheFirstPressOnlyWakesIt()
    {
        Boot();
        EnterLevelMenu();
        // Past the 2.1 s intro, the A press and this wait, the menu counts as idle and the idle
        // path plays.
        PlayerLoop.RunSeconds(7.1f);
        Assert.True(mFront.idleCamPaths[0].isPlaying);
        Press(Pad.Right);
        // The first press only stops the idle path and leaves the selection alone.
        Assert.Equal(0, mLevels.selectedIndex);
        Assert.False(mFront.idleCamPaths[0].isPlaying);
        Press(Pad.Right);
        Assert.Equal(1, mLevels.selectedIndex);
    }

    [Fact]
    public void LeavingAMemoryFromPauseReopensItsRingWithoutStartScreenOrIntro()
    {
        Boot();
        SaveProgress();
        Game.primaryUser = User.list[0];
        SaveData.LoadAndMakeCurrent(SaveData.GetDefaultName());
        GameManager.Instance.levelIndex = 1;
        GameManager.Instance.memoryIndex = 1;
        Enter(FrontMenu.Source.PauseMenu);
        // Entry from the pause menu skips the intro and start screen and reopens the ring of the
        // memory that was left.
        Assert.False(mState.watchingIntroCutscene || mFront.startMenuGroup.activeSelf);
        Assert.True(mMemories[1].gameObject.activeSelf);
        Assert.Equal(1, mMemories[1].selectedIndex);
        Assert.Equal(MusicChoice.kMenu, MusicManager.Instance.current.choice);
        // Shows level index 1 as menu level 2.
        Assert.Equal(2, MusicManager.Instance.currentMenuLevelIndex);
        Assert.Empty(mErrors);
    }

    // A scene's end path, as a memory's last scene and the finale hold it, loading the next scene.
    void EndPath(int memoryIndex, string scene)
    {
        GameManager.Instance.memoryIndex = memoryIndex;
        CameraPathAnimator path = Path("EndPath", 1f, null);
        // Unlike the menu paths, this one starts by itself. The 1.5 s wait covers its 1 s length
        // plus the 0.5 s fade delay before the scene changes.
        path.playOnStart = true;
        var exit = path.gameObject.AddComponent<SetSceneAtEndOfCameraPath>();
        exit.sceneName = scene; exit.fadeDelay = 0.5f;
        PlayerLoop.RunSeconds(1.5f);
    }

    [Fact]
    public void TheEndOfAMemoryALevelAndTheFinalesCreditsReopenTheirMenus()
    {
        Boot();
        SaveProgress();
        Game.primaryUser = User.list[0];
        SaveData.LoadAndMakeCurrent(SaveData.GetDefaultName());
        mPad = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        PlayerLoop.RegisterScene("frontMenu", BuildFrontScene);
        PlayerLoop.RegisterScene("credits", () =>
        {
            new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            new GameObject("Credits").AddComponent(sCreditsSource.DeclaringType);
        });
        GameManager.Instance.levelIndex = 1;

        EndPath(1, "frontMenu");        // memory 2-2: its ring again
        Assert.False(mState.watchingIntroCutscene || mFront.startMenuGroup.activeSelf || mMenu.IsLevelMenu);
        Assert.Equal(1, mMemories[1].selectedIndex);
        EndPath(3, "frontMenu");        // memory 2-4, the level's last: the level ring
        Assert.True(mMenu.IsLevelMenu && !mFront.startMenuGroup.activeSelf);

        EndPath(3, "credits");          // the finale's end: the credits, skipped, then the level ring
        Assert.Equal("credits", Application.loadedLevelName);
        // B skips the credits; after the fade the level ring is open, not the options.
        Press(Pad.B);
        PlayerLoop.RunSeconds(1.5f);
        Assert.True(mMenu.IsLevelMenu && !mFront.optionsModal.gameObject.activeSelf);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void CreditsSkippedWithThePadReturnToTheOptions()
    {
        Boot();
        mPad = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        PlayerLoop.RegisterScene("frontMenu", BuildFrontScene);
        PlayerLoop.RegisterScene("credits", () =>
        {
            new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            new GameObject("Credits").AddComponent(typeof(FrontMenu).Assembly.GetType("CreditsMenu"));
        });
        // as OptionsMenu.OpenCredits
        sCreditsSource.SetValue(null, FrontMenu.Source.OptionsMenuCredits);
        // Credits music is cued before loading, as opening the credits from the options would do,
        // and the credits scene is loaded directly.
        MusicManager.Instance.CueMusic(MusicChoice.kCredits);
        GameManager.Instance.StartLoadingScene("credits", () => GameManager.Instance.AllowSceneActivation(true));
        PlayerLoop.Frames(5);
        Assert.Equal(MusicChoice.kCredits, MusicManager.Instance.current.choice);

        Press(Pad.B);
        PlayerLoop.RunSeconds(1.5f);
        // With the source set to the options menu's credits, skipping reopens the options modal
        // and menu music returns.
        Assert.True(mFront.optionsModal.gameObject.activeSelf);
        Assert.Equal(MusicChoice.kMenu, MusicManager.Instance.current.choice);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void TheScoresModalListsTheSelectedMemoryBoardStepsItsFilterAndClosesWithB()
    {
        Boot();
        // memory 2-3 ends with a new best, which the game posts; a rival's best is already on its board
        Game.primaryUser = User.list[0];
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        GameManager.Instance.levelIndex = 1;
        GameManager.Instance.memoryIndex = 2;
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // Runs a bare unleash phase to 1200 points. Stopping it and running a frame records the
        // best score for memory 2-3, which the scores board then lists.
        var unleash = new GameObject("Unleash").AddComponent<UnleashPhase>();
        PlayerLoop.Frame();
        GameManager.Instance.score.Reset();
        unleash.StartPhase();
        GameManager.Instance.score.IncreaseScore(1200);
        unleash.StopPhase();
        PlayerLoop.Frame();
        // Adds a tab-separated entry to board 2-3-normal in the leaderboard file under the save
        // folder.
        System.IO.File.AppendAllText(SaveFolder(mLog, mBase) + "/leaderboards.txt", "2-3-normal\t7\t9000\tRival\n");

        Enter(FrontMenu.Source.PauseMenu);
        Press(Pad.Y);
        string me = "2 " + Game.primaryUser.name + " 1200";
        // The rival's 9000 ranks first and the user's 1200 second; the third row is hidden and
        // formats as an empty string.
        Assert.Equal(new[] { "1 Rival 9000", me, "" }, mRows.ConvertAll(Row));
        Press(Pad.X); // friends: the user's own entry
        Assert.Equal(new[] { me, "", "" }, mRows.ConvertAll(Row));

        Press(Pad.B);
        Assert.False(mFront.scoresModal.gameObject.activeSelf);
        // After B closes the modal, the memory ring takes input again and moves from index 2 to 3.
        Press(Pad.Right);
        Assert.Equal(3, mMemories[1].selectedIndex);
        Assert.Empty(mErrors);
    }

    /// <summary>
    /// Visible rows become "rank name score"; hidden rows become "", so an assertion can list all
    /// three rows.
    /// </summary>
    static string Row(ScoreRow r) { return r.visible ? r.rank.text + " " + r.name.text + " " + r.score.text : ""; }
}
