/*
 * Tests the graphics options menu and the components that apply quality levels in a scene.
 * GameOptions caches, QualitySettings, the screen and the cursor are process-wide, so fields
 * snapshot them through reflection at construction and Dispose writes them back; the constructor
 * also resets the option caches so each test starts from defaults. OpenOptions builds the options
 * hierarchy inactive, wires every toggle and label, then activates it so the menus initialise with
 * all references set. The other tests build a camera, a terrain or a deferred camera, let it wake
 * or run a frame, and compare the settings left behind as one joined string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityStandardAssets.ImageEffects;
using Xunit;

// Graphics quality: the options' GraphicsMenu, and what applies the levels in a scene (camera effects, terrain,
// the deferred-rendering workaround beside the depth-image blur).
public class GraphicsTests : GameTest
{
    // Process-wide state (GameOptions, quality, screen, cursor, render target): put back after each test.
    static readonly FieldInfo[] kStatics = Array.FindAll(typeof(GameOptions).GetFields(BindingFlags.NonPublic | BindingFlags.Static),
        f => f.Name.EndsWith("Cache") || f.Name == "sDifficulty");
    /// <summary>
    /// Every public static QualitySettings property is read at construction and set back in
    /// Dispose.
    /// </summary>
    static readonly PropertyInfo[] kQuality = typeof(QualitySettings).GetProperties(BindingFlags.Public | BindingFlags.Static);
    static readonly FieldInfo kCursor = typeof(GameManager).GetField("sDefaultCursor", BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// Enum fields are kept by value; any other field gets a new instance built from its current
    /// value through a one-argument constructor, instead of keeping the reference the test will
    /// modify.
    /// </summary>
    readonly object[] mStatics = Array.ConvertAll(kStatics, f => f.FieldType.IsEnum ? f.GetValue(null) : Activator.CreateInstance(f.FieldType, f.GetValue(null)));
    readonly object[] mQuality = Array.ConvertAll(kQuality, p => p.GetValue(null));
    readonly bool mCursor = (bool)kCursor.GetValue(null);

    public GraphicsTests()
    {
        // Enum-typed fields are set to kDefaultDifficulty and the others to a freshly constructed
        // instance, so saved options from earlier runs do not leak in.
        foreach (FieldInfo f in kStatics) f.SetValue(null, f.FieldType.IsEnum ? GameOptions.kDefaultDifficulty : Activator.CreateInstance(f.FieldType));
    }

    public override void Dispose()
    {
        base.Dispose();
        for (int i = 0; i < kStatics.Length; ++i) kStatics[i].SetValue(null, mStatics[i]);
        for (int i = 0; i < kQuality.Length; ++i) kQuality[i].SetValue(null, mQuality[i]);
        // Puts the screen back to a fixed 1920x1080 fullscreen, since the tests switch to windowed
        // sizes.
        Screen.SetResolution(1920, 1080, true);
        GameManager.ShowMouseCursor(null, mCursor);
        RenderTexture.active = null;
    }

    /// <summary>
    /// Every menu part hangs under the root, so it becomes active only when the root does.
    /// </summary>
    static T Child<T>(GameObject parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static List<UIToggle> Toggles(GameObject parent, int count)
    {
        var l = new List<UIToggle>();
        for (int i = 0; i < count; ++i) l.Add(Child<UIToggle>(parent));
        return l;
    }

    GraphicsMenu mMenu;
    ControllerOptionsMenu mOptions;

    // The options menu as the front menu holds it, its graphics page wired as the prefab wires it.
    void OpenOptions()
    {
        var root = new GameObject("OptionsMenu");
        // Kept inactive so the menus initialise only once the root is activated, with every field
        // below already wired.
        root.SetActive(false);
        mMenu = Child<GraphicsMenu>(root);
        GameObject g = mMenu.gameObject;
        // Sets the five quality toggle lists by field name, four toggles each, one per level 0 to
        // 3.
        foreach (string q in new[] { "texture", "model", "lighting", "shadow", "particle" })
            typeof(GraphicsMenu).GetField(q + "QualityToggles").SetValue(mMenu, Toggles(g, 4));
        List<UIToggle> pairs = Toggles(g, 4);
        mMenu.vsyncToggle = pairs[0]; mMenu.vsyncToggleOff = pairs[1];
        mMenu.windowedToggle = pairs[2]; mMenu.windowedToggleOff = pairs[3];
        // With this wired, switching the windowed toggle swaps the label between Resolution and
        // Window Size and the list of sizes stepped through.
        mMenu.windowedToggle.onChange.Add(new EventDelegate(mMenu, "OnFullscreenToggle"));
        mMenu.resolutionLabel = Child<UILabel>(g);
        mMenu.resolutionLabel.gameObject.AddComponent<UILocalize>();
        mMenu.resolutionText = Child<UILabel>(g);
        mOptions = root.AddComponent<ControllerOptionsMenu>();
        mOptions.difficultyToggles = Toggles(root, 3);
        mOptions.vibrationToggleOff = Child<UIToggle>(root);
        mOptions.vibrationToggle = Child<UIToggle>(root);
        root.SetActive(true);
        PlayerLoop.Frame();
    }

    static void Pick(List<UIToggle> group, int index) { for (int i = 0; i < group.Count; ++i) group[i].Set(i == index); }
    /// <summary>
    /// The off toggle is set before the on one.
    /// </summary>
    static void Pair(UIToggle on, UIToggle off, bool value) { off.Set(!value); on.Set(value); }
    /// <summary>
    /// Label and value joined, e.g. "Window Size 1280x720".
    /// </summary>
    string Shown { get { return mMenu.resolutionLabel.text + " " + mMenu.resolutionText.text; } }

    [Fact]
    public void SavedLevelsVsyncAndWindowSizeApplyAtOnceAndShowAgain()
    {
        Boot();
        OpenOptions();
        // Defaults on opening: shadow level 1, vsync on and fullscreen at 1366x768.
        Assert.True(mMenu.shadowQualityToggles[1].value && mMenu.vsyncToggle.value && mMenu.windowedToggleOff.value);
        Assert.Equal("Resolution 1366x768", Shown);

        Pick(mMenu.modelQualityToggles, 3);
        Pick(mMenu.lightingQualityToggles, 0);
        Pick(mMenu.shadowQualityToggles, 2);
        Pick(mMenu.particleQualityToggles, 0);
        Pair(mMenu.vsyncToggle, mMenu.vsyncToggleOff, false);
        Pair(mMenu.windowedToggle, mMenu.windowedToggleOff, true);
        Assert.Equal("Window Size 1280x720", Shown);
        // One step up from 1280x720 in windowed mode gives 1600x900, which the screen takes on
        // save.
        mMenu.HigherResolution();
        mOptions.OnSave();

        // Values joined in order: blend weights, pixel light count, shadow cascades, shadow
        // distance, particle raycast budget and vSync count.
        Assert.Equal("FourBones 0 4 80 4 0", string.Join(" ", QualitySettings.blendWeights, QualitySettings.pixelLightCount,
            QualitySettings.shadowCascades, QualitySettings.shadowDistance, QualitySettings.particleRaycastBudget, QualitySettings.vSyncCount));
        Assert.True(Screen.width == 1600 && Screen.height == 900 && !Screen.fullScreen && Cursor.visible);
        // The fullscreen resolution is kept apart from the window size and stays 1366 wide.
        Assert.Equal(1366, GameOptions.fullscreenResolution.width);

        // Deactivating and reactivating makes the menu read the saved options again to show them.
        mOptions.gameObject.SetActive(false);
        mOptions.gameObject.SetActive(true);
        Assert.True(mMenu.modelQualityToggles[3].value && mMenu.vsyncToggleOff.value && mMenu.windowedToggle.value);
        Assert.Equal("Window Size 1600x900", Shown);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ResolutionStepsWithinTheModesListAndATooSmallSizeSavesAs720p()
    {
        GameOptions.fullscreenResolution = new Resolution { width = 1920, height = 1080 };
        GameOptions.windowSize = new Resolution { width = 320, height = 180 };
        Boot();
        OpenOptions();
        Assert.Equal("Window Size 320x180", Shown);
        mOptions.OnSave();
        // A saved window smaller than 1280x720 is raised to 1280x720, though the menu showed
        // 320x180 before saving.
        Assert.Equal("1280x720", GameOptions.windowSize.width + "x" + GameOptions.windowSize.height);

        mMenu.LowerResolution(); mMenu.LowerResolution(); mMenu.LowerResolution();
        Assert.Equal("Window Size 640x360", Shown);
        Pair(mMenu.windowedToggle, mMenu.windowedToggleOff, false);
        // After switching to fullscreen, stepping moves through the fullscreen list instead,
        // starting from the 1920x1080 set at the top.
        mMenu.HigherResolution();
        Assert.Equal("Resolution 1920x1080", Shown);
        mMenu.LowerResolution();
        Assert.Equal("Resolution 1600x900", Shown);

        mMenu.ResetToDefaultValues();
        Assert.Equal("Resolution 1366x768", Shown);
        Assert.Empty(mErrors);
    }

    // A main camera with the image effects the scenes use, the configurator's inspector asking for some effects
    // only from higher levels; what each effect is left with after Awake.
    static string CameraEffects(bool bloomOn)
    {
        var go = new GameObject("Main Camera");
        // The configurator is added last and the object activated afterwards, so it wakes with its
        // minimum levels set and every effect present.
        go.SetActive(false);
        go.AddComponent<Camera>();
        var bloom = go.AddComponent<SENaturalBloomAndDirtyLens>(); bloom.enabled = bloomOn;
        var vignette = go.AddComponent<VignetteAndChromaticAberration>(); vignette.blur = 0.5f;
        var cameraBlur = go.AddComponent<CameraMotionBlur>();
        var shafts = go.AddComponent<SunShafts>(); shafts.resolution = SunShafts.SunShaftsResolution.High;
        var aa = go.AddComponent<Antialiasing>();
        var fog = go.AddComponent<GlobalFog>();
        var noise = go.AddComponent<NoiseAndGrain>();
        var blur = go.AddComponent<MotionBlur>(); blur.extraBlur = true;
        var config = go.AddComponent<ImageEffectConfigurator>();
        // Motion blur is asked for from level 1, fog from level 2 and noise from level 3.
        config.motionBlur.minQuality = 1; config.fog.minQuality = 2; config.noise.minQuality = 3;
        go.SetActive(true);
        // After applying its level the configurator is left disabled.
        Assert.False(config.enabled);
        Func<Behaviour, string> on = e => e.enabled ? "on:" : "off:";
        // Each effect gives on: or off: followed by the setting it was left with, and the
        // antialiasing mode stands alone.
        return string.Join(" ", on(bloom) + bloom.numIterations, on(vignette) + vignette.blur + "/" + vignette.intensity,
            on(cameraBlur) + cameraBlur.filterType, on(shafts) + shafts.resolution + "/" + shafts.useDepthTexture, aa.mode,
            on(fog), on(noise), on(blur) + blur.extraBlur);
    }

    /// <summary>
    /// For example at level 0 the camera motion blur is off, the vignette gets 0/0, sun shafts drop
    /// to Low and antialiasing to NFAA, while a bloom disabled beforehand stays off with its 4
    /// iterations.
    /// </summary>
    [Theory]
    [InlineData(1, true, "on:1 on:0.5/0.036 on:LocalBlur on:Normal/False SSAA off: off: on:False")]
    [InlineData(0, true, "on:1 on:0/0 off:Reconstruction on:Low/False NFAA off: off: on:False")]
    [InlineData(0, false, "off:4 on:0/0 off:Reconstruction on:Low/False NFAA off: off: on:False")]
    [InlineData(2, true, "on:4 on:0.5/0.036 on:Reconstruction on:High/True FXAA2 on: off: on:True")]
    [InlineData(3, true, "on:4 on:0.5/0.036 on:Reconstruction on:High/True FXAA3Console on: on: on:True")]
    public void EachFsfxLevelLeavesItsEffectSet(int level, bool bloomOn, string expected)
    {
        GameOptions.fsfxQualityLevel = level;
        Assert.Equal(expected, CameraEffects(bloomOn));
        Assert.Empty(mErrors);
    }

    // The terrain's reflection probes, detail distance and density.
    [Theory]
    [InlineData(0, "Off 16 0.2 False")]
    [InlineData(1, "Simple 40 0.6 False")]
    [InlineData(3, "BlendProbes 80 1 True")]
    public void LowerModelQualityCutsTerrainDetail(int level, string expected)
    {
        GameOptions.modelQualityLevel = level;
        var go = new GameObject("Terrain");
        go.SetActive(false);
        Terrain t = go.AddComponent<Terrain>();
        // ReduceTerrain applies the model quality level when the object is activated.
        go.AddComponent<ReduceTerrain>();
        go.SetActive(true);
        Assert.Equal(expected, string.Join(" ", t.reflectionProbeUsage, t.detailObjectDistance, t.detailObjectDensity, t.castShadows));
    }

    // A deferred main camera holding the depth-image blur and the workaround, maybe a later camera like it; the
    // renderer's part: OnPostRender with the target active, then the last effect towards the framebuffer (null).
    [Theory]
    [InlineData(Game.ControlMode.Camera, RenderingPath.DeferredShading, true, "target", true)]
    [InlineData(Game.ControlMode.Controller, RenderingPath.DeferredShading, true, "source", true)]
    [InlineData(Game.ControlMode.Camera, RenderingPath.Forward, true, "framebuffer", false)]
    [InlineData(Game.ControlMode.Camera, RenderingPath.DeferredShading, false, "framebuffer", false)]
    public void WorkaroundRestoresTheTargetOnlyForAnEvenEffectChainElseBowsOut(Game.ControlMode mode, RenderingPath path, bool laterCamera, string active, bool stays)
    {
        GameOptions.preferredControlMode = mode;
        var other = new GameObject("Camera2").AddComponent<Camera>();
        other.depth = 1f;
        // The higher-depth camera counts as a later camera like the main one only when it is
        // perspective.
        other.orthographic = !laterCamera;
        var go = new GameObject("Main Camera");
        go.AddComponent<Camera>().renderingPath = path;
        go.AddComponent<DepthImageBlur>();
        var fix = go.AddComponent<WorkaroundForUnityDeferredRenderFsfxPipelineBug>();
        PlayerLoop.Frame();
        // The renderer's sequence is imitated: the target active at OnPostRender, then the source
        // active while the last effect draws towards a null destination.
        RenderTexture target = new RenderTexture(64, 64, 0, RenderTextureFormat.ARGB32), source = new RenderTexture(64, 64, 0, RenderTextureFormat.ARGB32);
        RenderTexture.active = target;
        Call(fix, "OnPostRender");
        RenderTexture.active = source;
        Call(fix, "OnRenderImage", source, null);
        // "framebuffer" stands for any active texture that is neither target nor source.
        Assert.Equal(active, RenderTexture.active == target ? "target" : RenderTexture.active == source ? "source" : "framebuffer");
        Assert.Equal(stays, fix.enabled);
        // The workaround logs this line exactly when it disables itself.
        Assert.Equal(!stays, mLog.Contains("You don't need this workaround script; disabling"));
        Assert.Empty(mErrors);
    }

    static void Call(object o, string method, params object[] args)
    {
        // Invokes a non-public instance method by name, since the Unity message methods are
        // private here.
        o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
    }
}
