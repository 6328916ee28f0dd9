using System.Linq;
using UnityEngine;
using Xunit;

// The HUD during play: the Score feeds HudManager, which pushes to the scene's GameplayUI (the form for the control
// mode); the meter's tiers raise the level track's rows; the fade; the credits running to their end.
public class HudTests : GameTest
{
    static readonly System.Reflection.FieldInfo sSource = typeof(FrontMenu).GetField("sSource", (System.Reflection.BindingFlags)40);   // NonPublic | Static
    readonly object mSource = sSource.GetValue(null);
    readonly Game.ControlMode mMode = GameOptions.preferredControlMode;
    CameraGameplayUI mCamHud;
    ControllerGameplayUI mPadHud;

    public override void Dispose()
    {
        base.Dispose();
        GameOptions.preferredControlMode = mMode;
        SaveData.InvalidateCurrentSave();
        sSource.SetValue(null, mSource);
    }

    static GameObject Inactive(string name) { var go = new GameObject(name); go.SetActive(false); return go; }

    static T Part<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static T Hud<T>() where T : GameplayUI
    {
        var go = Inactive(typeof(T).Name);
        go.tag = "HUD";
        go.AddComponent<UIRoot>();
        var hud = go.AddComponent<T>();
        hud.scoreLabel = Part<UILabel>(go, "Score"); hud.chainLabel = Part<UILabel>(go, "Chain"); hud.percentLabel = Part<UILabel>(go, "Percent");
        hud.oneStar = Part<UISprite>(go, "1"); hud.twoStars = Part<UISprite>(go, "2"); hud.threeStars = Part<UISprite>(go, "3");
        hud.progressBar = Part<UIProgressBar>(go, "Meter");
        go.SetActive(true);
        return hud;
    }

    // Memory 1-1's scene after the boot: its camera and both HUD forms (each keeps itself for its mode only).
    Score Play(Game.ControlMode mode)
    {
        GameOptions.preferredControlMode = mode;
        Boot();
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName());
        GameManager.Instance.levelIndex = GameManager.Instance.memoryIndex = 0;
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        mCamHud = Hud<CameraGameplayUI>();
        mPadHud = Hud<ControllerGameplayUI>();
        PlayerLoop.Frame();
        GameManager.Instance.score.Reset();
        return GameManager.Instance.score;
    }

    string[] Stars(GameplayUI hud) { return new[] { hud.oneStar, hud.twoStars, hud.threeStars }.Select(s => s.gameObject.activeSelf ? "*" : "-").ToArray(); }
    string[] Tiers() { return mLog.Where(l => l.StartsWith("========")).Select(l => l.Split(' ')[1]).ToArray(); }

    [Fact]
    public void ScoreChainPercentStarsAndTheChasingMeterShowOnTheControllerHud()
    {
        Score score = Play(Game.ControlMode.Controller);
        GameplayUI hud = mPadHud;
        Assert.True(!mCamHud.gameObject.activeSelf && HudManager.proxy == hud);
        Assert.Equal("x1", hud.chainLabel.text);
        for (int i = 0; i < 7; ++i) score.IncreaseChain();   // the first five hits don't count
        Assert.Equal("x2", hud.chainLabel.text);
        score.IncreaseScore(6000);                          // 12000 of memory 1-1's 40000 (normal)
        Assert.Equal(new[] { "12000", "30%" }, new[] { hud.scoreLabel.text, hud.percentLabel.text });
        Assert.Equal(new[] { "*", "-", "-" }, Stars(hud));
        score.IncreaseScore(10000);
        Assert.Equal("80%", hud.percentLabel.text);
        Assert.Equal(new[] { "*", "*", "*" }, Stars(hud));
        for (int i = 0; i < 50; ++i) score.IncreaseChain();
        Assert.Equal("x40", hud.chainLabel.text);
        score.BreakChain();
        Assert.Equal("x1", hud.chainLabel.text);

        score.progress = 0.5f;                              // the meter chases at a quarter a second
        PlayerLoop.RunSeconds(1f);
        Assert.Equal(0.25f, hud.progressBar.value, 2);
        PlayerLoop.RunSeconds(1.5f);
        Assert.Equal(0.5f, hud.progressBar.value, 3);
        Assert.Empty(mErrors);
    }

    // A scene change brings a new HUD: it shows what HudManager already holds, before any value changes.
    [Fact]
    public void ANewScenesHudShowsTheHeldScoreChainAndNoStarsAtZeroPercent()
    {
        Score score = Play(Game.ControlMode.Controller);
        score.IncreaseScore(121);
        for (int i = 0; i < 7; ++i) score.IncreaseChain();
        Object.Destroy(mPadHud.gameObject);
        PlayerLoop.Frame();
        GameplayUI hud = Hud<ControllerGameplayUI>();
        PlayerLoop.Frame();
        Assert.Equal(new[] { "121", "x2", "0%" }, new[] { hud.scoreLabel.text, hud.chainLabel.text, hud.percentLabel.text });
        Assert.Equal(new[] { "-", "-", "-" }, Stars(hud));
    }

    [Fact]
    public void EachMeterStepRaisesAtMostOneTierAndSetsTheLevelTracksRow()
    {
        Score score = Play(Game.ControlMode.Controller);
        MusicManager.Instance.CueMainTrackMusic(1);
        for (int i = 0; i < 60 && MusicManager.Instance.isLoading; i++) PlayerLoop.Frame();
        MusicManager.Instance.SetCurrentMusic();
        score.progress = 0.3f;
        Assert.Equal(0, MusicManager.Instance.level);
        score.progress = 0.9f;                              // past 0.4, 0.6 and 0.8 at once: only the first tier
        Assert.Equal(1, MusicManager.Instance.level);
        PlayerLoop.RunSeconds(0.6f);                        // the row changes on the next beat
        Assert.Equal("level1_row1", ((MusicObject)MusicManager.Instance.currentTrack).getActiveBasicClip(0).name);
        score.progress = 1.5f;
        Assert.Equal(4, MusicManager.Instance.level);
        score.progress = 0.5f;                              // a drop changes nothing until the meter rises again
        Assert.Equal(4, MusicManager.Instance.level);
        score.progress = 0.7f;
        Assert.Equal(2, MusicManager.Instance.level);
        Assert.Equal(new[] { "MEGA", "EXTRA", "SUPER" }, Tiers());
        Inactive("Phase2").AddComponent<AssemblyPhase>().StartPhase();   // phase 2 (not woken: no laser needed)
        score.progress = 0.9f;                              // the gate phase's meter is silent
        Assert.Equal(2, MusicManager.Instance.level);
        Assert.Equal(3, Tiers().Length);
        Assert.Empty(mErrors);
    }

    // The camera form keeps itself in camera mode; its nucleus scores are pooled popups living their span.
    [Fact]
    public void TheCameraHudPopsNucleusScoresThatGoBackToThePoolAfterTheirSpan()
    {
        Play(Game.ControlMode.Camera);
        Assert.True(!mPadHud.gameObject.activeSelf && HudManager.proxy == mCamHud);
        var popup = Part<LimitedLifeSpan>(Inactive("Prefabs"), "NucleusScore");
        popup.lifeSpan = 0.5f;
        popup.gameObject.AddComponent<UILabel>();
        HudManager.proxy.CreateNucleusScore("+1", false);   // no prefab set yet
        Assert.Contains("Cannot create Nucleus Score widget.", mLog);
        mCamHud.nucleusScore = popup;
        mCamHud.nucleusScoreHolderLeft = Part<UIWidget>(mCamHud.gameObject, "Left").transform;
        mCamHud.nucleusScoreHolderRight = Part<UIWidget>(mCamHud.gameObject, "Right").transform;

        HudManager.proxy.CreateNucleusScore("+100", false);
        UILabel shown = Assert.Single(mCamHud.nucleusScoreHolderRight.GetComponentsInChildren<UILabel>());
        Assert.Equal("+100", shown.text);
        PlayerLoop.RunSeconds(0.4f);
        Assert.True(shown.gameObject.activeSelf);
        PlayerLoop.RunSeconds(0.2f);
        Assert.False(shown.gameObject.activeSelf);
        Assert.Equal("NucleusScore Pool", shown.transform.parent.name);

        HudManager.proxy.CreateNucleusScore("+50");
        Assert.Same(shown, Assert.Single(mCamHud.nucleusScoreHolderLeft.GetComponentsInChildren<UILabel>()));
        Assert.Equal("+50", shown.text);
        PlayerLoop.RunSeconds(0.6f);                        // a reused popup lives its whole span again
        Assert.False(shown.gameObject.activeSelf);
        Assert.Empty(mErrors);
    }

    // GameOver's and the menus' fade, as the overlay runs it while the simulation is frozen.
    [Fact]
    public void TheSceneFadeRunsOnUnscaledTimeAndTurnsBackWithoutAJump()
    {
        Play(Game.ControlMode.Controller);
        TransitionOverlay fade = HudManager.Instance.transition;
        int done = 0;
        fade.OnDone += () => done++;
        TimeManager.Instance.PauseSimulation();
        HudManager.Instance.StartSceneTransition(0.5f, Color.black);
        PlayerLoop.RunSeconds(0.55f);
        Assert.True(fade.visible && done == 1);
        Assert.Equal(new Color(0f, 0f, 0f, 1f), fade.fade.color);

        HudManager.Instance.EndSceneTransition(1f);
        PlayerLoop.RunSeconds(0.5f);
        float alpha = fade.fade.alpha;
        Assert.InRange(alpha, 0.4f, 0.6f);
        HudManager.Instance.StartSceneTransition(1f);       // back to white from where it was
        PlayerLoop.Frame();
        Assert.InRange(fade.fade.alpha, alpha, alpha + 0.05f);
        Assert.Equal(Color.white.r, fade.fade.color.r);
        PlayerLoop.RunSeconds(1f);
        Assert.Equal(1f, fade.fade.alpha);
        Assert.Equal(2, done);                              // the broken-off Hide never reports
        TimeManager.Instance.UnpauseSimulation();
        Assert.Empty(mErrors);
    }

    [Fact]
    public void CreditsScrollForTheirDurationThenFadeIntoTheFrontMenu()
    {
        Boot();
        Transform text = null;
        var front = false;
        PlayerLoop.RegisterScene("frontMenu", () => front = true);
        PlayerLoop.RegisterScene("credits", () =>
        {
            new GameObject("UI Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>().cachedCamera.aspect = 4f / 3f;
            var credits = new GameObject("Credits").AddComponent(typeof(FrontMenu).Assembly.GetType("CreditsMenu"));
            credits.GetType().GetField("duration").SetValue(credits, 2f);
            text = new GameObject("Names").transform;
            ((System.Collections.Generic.List<Transform>)credits.GetType().GetField("scrollList").GetValue(credits)).Add(text);
        });
        typeof(FrontMenu).Assembly.GetType("CreditsMenu").GetField("source").SetValue(null, FrontMenu.Source.OptionsMenuCredits);
        MusicManager.Instance.CueMusic(MusicChoice.kCredits);   // as OptionsMenu.OpenCredits
        GameManager.Instance.StartLoadingScene("credits", () => GameManager.Instance.AllowSceneActivation(true));
        for (int i = 0; i < 120 && Application.loadedLevelName != "credits"; i++) PlayerLoop.Frame();
        PlayerLoop.RunSeconds(1.5f);
        Assert.Equal(0.5f * 4f / 3f * 1.5f, text.position.y, 1);   // faster on a narrower screen
        Assert.False(HudManager.Instance.transition.visible);
        PlayerLoop.RunSeconds(1f);
        Assert.True(HudManager.Instance.transition.visible && !front);
        PlayerLoop.RunSeconds(1.5f);
        Assert.True(front && Application.loadedLevelName == "frontMenu");
        Assert.Equal(FrontMenu.Source.OptionsMenuCredits, FrontMenu.source);
        // the credits music plays on until the menu takes over
        Assert.Equal(new[] { MusicChoice.kCredits, MusicChoice.kMenu }, new[] { MusicManager.Instance.current.choice, MusicManager.Instance.cued.choice });
        PlayerLoop.RunSeconds(1.1f);                        // and the front menu fades in
        Assert.False(HudManager.Instance.transition.visible);
        Assert.Empty(mErrors);
    }
}
