/*
 * Runs the game's own save and platform code after GameTest's Boot. Each fact builds just enough
 * of a level scene for memory 2-3, plays its final unleash phase for a set number of frames, then
 * checks what was recorded in SaveData, written to disk or to the platform save file, posted to
 * leaderboards or unlocked as achievements. Without SignIn the profile is written as
 * controller.sav in the base folder; after SignIn it goes into the user's platform save file
 * instead. Dispose clears the static primary user, the current save and the intro-movie option
 * before the base cleanup runs.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using atrophy;

// Save profiles, memory completion, leaderboards and achievements, through the game's own code after the boot.
public class SaveProfileTests : GameTest
{
    public override void Dispose()
    {
        Game.primaryUser = null;
        SaveData.InvalidateCurrentSave();
        GameOptions.introMovie = true;
        base.Dispose();
    }

    // The end of memory 2-3: a level scene's camera, HUD and final phase.
    static UnleashPhase Scene()
    {
        // Indexes start at zero: level 1, memory 2 is memory 2-3, which is also why the board is
        // named "2-3-normal".
        GameManager.Instance.levelIndex = 1;
        GameManager.Instance.memoryIndex = 2;
        // The tagged camera and the HUD exist before the phase is added, and one frame runs so
        // that all three have started before the phase is used.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        new GameObject("HUD").AddComponent<ControllerGameplayUI>();
        var unleash = new GameObject("Unleash").AddComponent<UnleashPhase>();
        PlayerLoop.Frame();
        return unleash;
    }

    // The phase runs with full progress and the chain earlier phases built; activity (as the finger lasers report it)
    // drains the progress into points.
    static Score Play(UnleashPhase unleash, int frames, int hits = 0)
    {
        Score score = GameManager.Instance.score;
        // Reset clears any earlier run, and the chain is built up before progress is set to 1, the
        // full amount the phase drains.
        score.Reset();
        for (int i = 0; i < hits; ++i) score.IncreaseChain();
        score.progress = 1f;
        unleash.StartPhase();
        // Activity is reported once per frame, so the frame count decides how much progress
        // becomes points: 120 frames completes and perfects the memory, and 60 frames still
        // completes it.
        for (int i = 0; i < frames; ++i) { unleash.NotifyOfActivity(); PlayerLoop.Frame(); }
        // The tests check the saved profile right after Play returns, with no extra frame in
        // between.
        unleash.StopPhase();
        return score;
    }

    // The platform's signed-in user, bound as the front menu's start press binds it (FrontMenu.BindUser).
    static User SignIn() { return Game.primaryUser = User.list[0]; }

    [Fact]
    public void ACompletedMemoryIsRecordedSavedToTheProfileFileAndLoadsBack()
    {
        Boot();
        // With no user signed in, the default name gives the profile "controller", the name of the
        // file on disk and of the later loads.
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        Score score = Play(Scene(), 120);

        Assert.True(score.value > 0);
        MemorySaveData mem = SaveData.Current.GetCurrentMemory(1, 2);
        Assert.True(mem.completed && mem.perfected);
        // The record matches the score Play returned; the cast is needed because maxScore is a
        // ulong.
        Assert.Equal((ulong)score.value, mem.maxScore);
        Assert.Equal(score.percent, mem.maxPercent);
        Assert.True(File.Exists(Path.Combine(mBase, "controller.sav")));

        // Invalidating drops the in-memory profile, so LoadAndMakeCurrent has to read
        // controller.sav back from disk and leaves the result clean, not dirty.
        SaveData.InvalidateCurrentSave();
        SaveData loaded = SaveData.LoadAndMakeCurrent("controller");
        Assert.Same(loaded, SaveData.Current);
        mem = loaded.GetCurrentMemory(1, 2);
        Assert.True(mem.completed && !loaded.dirty);
        Assert.Equal((ulong)score.value, mem.maxScore);
        Assert.Equal(1, loaded.numMemoriesCompleted);
        Assert.Empty(mErrors);
    }

    // The level-wide records, as the collect phase keeps them, come back with the profile.
    [Fact]
    public void ALevelsRecordsSurviveASaveAndAFreshLoad()
    {
        Boot();
        GameManager.Instance.levelIndex = 1;
        LevelSaveData level = SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName()).GetActiveLevel();
        level.numAttempts++;
        // The records are set by hand, as the collect phase would set them, and saved directly
        // rather than through a phase.
        level.maxScore = 121; level.maxChain = 7; level.perfectedMolecules = true;
        Assert.True(SaveData.Current.Save());

        SaveData.InvalidateCurrentSave();
        level = SaveData.LoadAndMakeCurrent("controller").GetActiveLevel();
        // Compared as one array so that a single assertion covers all three: score 121, chain 7, 1
        // attempt.
        Assert.Equal(new ulong[] { 121, 7, 1 }, new ulong[] { level.maxScore, (ulong)level.maxChain, (ulong)level.numAttempts });
        Assert.True(level.perfectedMolecules && !level.dirty);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ASignedInUserKeepsTheProfileInThePlatformSaveFileWithTitleAndIcon()
    {
        Boot();
        User user = SignIn();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        Play(Scene(), 60);

        SaveFile file = user.GetSaveFileWithName("controller");
        Assert.True(file.existsOnDevice);
        Assert.EndsWith(" save data", file.title);
        // The 60-frame run gives the description "8% complete". The icon comes from
        // StreamingAssets/saveData.png beside the test binaries, and no controller.sav is written
        // in the base folder.
        Assert.Equal("8% complete", file.description);
        Assert.Equal(File.ReadAllBytes(AppContext.BaseDirectory + "StreamingAssets/saveData.png"), file.iconData);
        Assert.False(File.Exists(Path.Combine(mBase, "controller.sav")));

        SaveData.InvalidateCurrentSave();
        // Exists finds the profile through the platform save file as well.
        Assert.True(SaveData.Exists("controller"));
        Assert.True(SaveData.LoadAndMakeCurrent("controller").IsMemoryCompleted(1, 2));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void OnlyANewBestIsPostedToTheMemoryBoardAndTheUncoverAchievementComesAfterTheSplash()
    {
        Boot();
        User user = SignIn();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        UnleashPhase unleash = Scene();
        Leaderboard board = Game.GetActiveMemoryLeaderboard();
        Assert.Equal("2-3-normal", board.name);
        var posts = new System.Collections.Generic.List<Leaderboard.PostResult>();
        board.OnPostFinished = (lb, u, s, r) => posts.Add(r);
        int best = Play(unleash, 120).value;
        Assert.False(user.HasUnlockedAchievement(Achievement.list[0]));
        // The uncover achievement is still locked when the phase stops and unlocked after 11.5
        // seconds of frames.
        PlayerLoop.RunSeconds(11.5f);
        Assert.True(user.HasUnlockedAchievement(Achievement.list[0]));
        Assert.False(user.HasUnlockedAchievement(Achievement.list[1]));

        Play(unleash, 30); // a worse run keeps the best
        // This frame would let a second post finish if one had been made, yet the list holds only
        // the first run's Success.
        PlayerLoop.Frame();
        Assert.Equal((ulong)best, SaveData.Current.GetActiveMemory().maxScore);
        Assert.Equal(new[] { Leaderboard.PostResult.Success }, posts);

        Leaderboard.GetResult got = null;
        board.OnGetFinished = (lb, r) => got = r;
        board.RetrieveScoresAsync(Leaderboard.Filter.None, user, 0, 10);
        PlayerLoop.Frame();
        var row = new GameObject("row").AddComponent<ScoreRow>();
        row.rank = row.gameObject.AddComponent<UILabel>();
        row.name = new GameObject("name").AddComponent<UILabel>();
        row.score = new GameObject("score").AddComponent<UILabel>();
        // The row is wired with labels by hand and hidden, so Set must fill rank, name and score
        // from the retrieved entry and also make the row visible again.
        row.Hide();
        row.Set(Assert.Single(got.scores));
        Assert.True(row.visible);
        Assert.Equal(new[] { "1", user.name, best.ToString() }, new[] { row.rank.text, row.name.text, row.score.text });
        Assert.Empty(mErrors);
    }

    [Fact]
    public void TheChainAndUnleashAchievementsUnlockAtTheirThresholds()
    {
        Boot();
        User user = SignIn();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        UnleashPhase unleash = Scene();
        Score score = GameManager.Instance.score;
        score.Reset();
        Achievement chain25 = Achievement.list[(int)Game.AchievementIndex.Chain25Things];
        // After 29 increases the chain achievement is still locked, and the 30th unlocks it, while
        // the stored maxChain reads 25.
        for (int i = 0; i < 29; ++i) score.IncreaseChain();
        Assert.False(user.HasUnlockedAchievement(chain25));
        score.IncreaseChain();
        Assert.True(user.HasUnlockedAchievement(chain25));
        Assert.Equal(25, SaveData.Current.GetActiveMemory().maxChain);

        Achievement unleash100k = Achievement.list[(int)Game.AchievementIndex.Unleash100k];
        Assert.True(Play(unleash, 360, 45).value >= 100000); // 3000 points at the chain's x40
        // Like the uncover achievement, the 100k one stays locked when the phase stops and unlocks
        // after 11.5 seconds of frames.
        Assert.False(user.HasUnlockedAchievement(unleash100k));
        PlayerLoop.RunSeconds(11.5f);
        Assert.True(user.HasUnlockedAchievement(unleash100k));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void AGuestSessionCompletesAMemoryWithoutWritingOrPosting()
    {
        Boot();
        SaveData.CreateSessionAndMakeCurrent(SaveData.GetDefaultName());
        Play(Scene(), 60);
        // The session records the completion in memory, yet no controller profile exists
        // afterwards.
        Assert.True(SaveData.Current.IsMemoryCompleted(1, 2));
        Assert.False(SaveData.Exists("controller"));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ADamagedProfileAsksToOverwriteAndAYesStartsAFreshOne()
    {
        // Three bytes written before Boot leave an unreadable profile for start-up to find.
        File.WriteAllBytes(Path.Combine(mBase, "controller.sav"), new byte[] { 1, 2, 3 });
        Boot();
        // MustLoadOrCreate returns false while the overlay asks whether to overwrite; Confirm
        // answers yes and makes a fresh current profile with no memories completed.
        Assert.False(SaveData.MustLoadOrCreate());
        Overlay overlay = GameManager.Instance.overlay;
        Assert.Equal(Localization.Get("confirmOverwriteBadSave"), overlay.confirmLabel.text);
        overlay.Confirm();
        Assert.False(SaveData.Current.anyMemoriesCompleted);
        Assert.True(SaveData.Current.Save());
        Assert.NotNull(SaveData.LoadAndMakeCurrent("controller"));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void APlatformSaveFailureIsReportedToThePlayer()
    {
        Boot();
        SignIn();
        // A directory placed where controller.sav would go makes the platform write fail with
        // Unknown.
        Directory.CreateDirectory(Path.Combine(SaveFolder(mLog, mBase), "controller.sav"));
        SaveData save = SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        Assert.False(save.Save());
        Assert.Equal(SaveFile.Error.Unknown, SaveData.lastError);
        // The overlay shows the localized saveFailed text followed by the error name in
        // parentheses, and it becomes visible.
        Assert.Equal(Localization.Get("saveFailed") + "(Unknown)", GameManager.Instance.overlay.messageLabel.text);
        Assert.True(GameManager.Instance.overlay.visible);
    }
}
