/*
 * Drives the controller and camera options menus through a UI tree built by hand. OpenMenu builds
 * an inactive root holding a SoundMenu and a GraphicsMenu, wires sliders and toggles to their
 * handlers by method name, adds the menu under test, then activates the root and runs a frame.
 * Tests change values through these widgets, call OnSave, OnReset, the control switches or a
 * cancel, and check GameOptions, the audio managers, QualitySettings and the stub pads. Restart
 * stands in for a new process. Dispose writes back the process-wide values that the field
 * initializers captured.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using atrophy;

// The options menus as the front menu holds them: Controller/CameraOptionsMenu over a SoundMenu and a GraphicsMenu.
public class OptionsTests : GameTest
{

    // GameOptions, MasterVolume, the current save are process-wide: put back after each test.
    static readonly FieldInfo[] kStatics = Array.FindAll(typeof(GameOptions).GetFields(BindingFlags.NonPublic | BindingFlags.Static),
        f => f.Name.EndsWith("Cache") || f.Name == "sDifficulty");
    /// <summary>
    /// Kept by reflection so that Dispose can put back whichever save was current before the test.
    /// </summary>
    static readonly FieldInfo kCurrentSave = typeof(SaveData).GetField("sCurrentSave", BindingFlags.NonPublic | BindingFlags.Static);
    /// <summary>
    /// Enum fields (sDifficulty) are stored as their boxed value. Every other field is stored as a
    /// new instance of its own type, built from the current value, rather than as the live object
    /// the test will change.
    /// </summary>
    readonly object[] mStatics = Array.ConvertAll(kStatics, f => f.FieldType.IsEnum ? f.GetValue(null) : Activator.CreateInstance(f.FieldType, f.GetValue(null)));
    readonly object mSave = kCurrentSave.GetValue(null);
    /// <summary>
    /// Field initializers run before the constructor body, so these snapshots hold the values from
    /// before the constructor's Restart.
    /// </summary>
    readonly float mMaster = MasterVolume.Instance.baseVolume;
    readonly int mTextureLimit = QualitySettings.masterTextureLimit;

    /// <summary>
    /// Each test starts with default option caches and no gamepads in any of the four slots.
    /// </summary>
    public OptionsTests() { Restart(); DisconnectPads(); }

    public override void Dispose()
    {
        DisconnectPads();
        // Pads and the depth camera are dropped before base teardown. The statics, save, volume
        // and texture limit are written back after it, so they are what the next test sees.
        RealSenseHost.Disconnect();
        base.Dispose();
        for (int i = 0; i < kStatics.Length; ++i) kStatics[i].SetValue(null, mStatics[i]);
        kCurrentSave.SetValue(null, mSave);
        MasterVolume.Instance.baseVolume = mMaster;
        QualitySettings.masterTextureLimit = mTextureLimit;
    }

    /// <summary>
    /// Covers slots 0 to 3.
    /// </summary>
    static void DisconnectPads() { for (int i = 0; i < 4; ++i) NativeStub_DisconnectGamepad(i); }

    // A new process: the engine reset, GameOptions knowing only what PlayerPrefs kept.
    static void Restart()
    {
        PlayerLoop.Reset();
        // Every cache gets a fresh default instance and the difficulty gets kDefaultDifficulty, so
        // nothing set earlier in this process survives except through PlayerPrefs.
        foreach (FieldInfo f in kStatics) f.SetValue(null, f.FieldType.IsEnum ? GameOptions.kDefaultDifficulty : Activator.CreateInstance(f.FieldType));
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        // Returns the component, not the object. Its GameObject is named by name and parented
        // under parent.
        return go.AddComponent<T>();
    }

    static UISlider Slider(GameObject parent, MonoBehaviour target, string method)
    {
        var s = Child<UISlider>(parent, method);
        // The handler is bound by method name on target, so a renamed handler breaks the wiring
        // without a compile error.
        s.onChange.Add(new EventDelegate(target, method));
        return s;
    }

    static List<UIToggle> Toggles(GameObject parent, int count)
    {
        var l = new List<UIToggle>();
        // Named toggle0 to toggleN-1, in the index order that Pick uses.
        for (int i = 0; i < count; ++i) l.Add(Child<UIToggle>(parent, "toggle" + i));
        return l;
    }

    /// <summary>
    /// Overwritten by each OpenMenu, so tests reach the submenus of the menu they opened last.
    /// </summary>
    static SoundMenu mSound;
    static GraphicsMenu mGraphics;

    static T OpenMenu<T>() where T : OptionsMenu
    {
        var root = new GameObject("OptionsMenu");
        // While the root is inactive, components added under it get no Awake or OnEnable. Every
        // reference is assigned before the menu's startup can read it.
        root.SetActive(false);
        mSound = Child<SoundMenu>(root, "Sound");
        mGraphics = Child<GraphicsMenu>(root, "Graphics");
        GameObject sound = mSound.gameObject, gfx = mGraphics.gameObject;
        mSound.masterVolumeSlider = Slider(sound, mSound, "OnMasterVolumeChanged");
        mSound.musicVolumeSlider = Slider(sound, mSound, "OnMusicVolumeChanged");
        mSound.sfxVolumeSlider = Slider(sound, mSound, "OnSfxVolumeChanged");
        mGraphics.textureQualityToggles = Toggles(gfx, 4);
        mGraphics.modelQualityToggles = Toggles(gfx, 4);
        mGraphics.lightingQualityToggles = Toggles(gfx, 4);
        mGraphics.shadowQualityToggles = Toggles(gfx, 4);
        mGraphics.particleQualityToggles = Toggles(gfx, 4);
        // Four toggles split into on/off pairs: vsync is 0 and 1, windowed is 2 and 3.
        List<UIToggle> pairs = Toggles(gfx, 4);
        mGraphics.vsyncToggle = pairs[0]; mGraphics.vsyncToggleOff = pairs[1];
        mGraphics.windowedToggle = pairs[2]; mGraphics.windowedToggleOff = pairs[3];
        mGraphics.resolutionLabel = Child<UILabel>(gfx, "resLabel");
        mGraphics.resolutionText = Child<UILabel>(gfx, "resText");
        T menu = root.AddComponent<T>();
        var controller = menu as ControllerOptionsMenu;
        // Anything that is not a ControllerOptionsMenu is treated as a CameraOptionsMenu.
        if (controller != null) {
            controller.difficultyToggles = Toggles(root, 3);
            controller.vibrationToggleOff = Child<UIToggle>(root, "vibOff");
            controller.vibrationToggle = Child<UIToggle>(root, "vibOn");
            // Only the "on" vibration toggle gets a handler.
            controller.vibrationToggle.onChange.Add(new EventDelegate(menu, "OnVibrationToggle"));
        } else {
            (menu as CameraOptionsMenu).depthSlider = Slider(root, menu, "OnDepthSliderChanged");
        }
        root.SetActive(true);
        // Activation plus one frame lets the menu and submenus run their startup and load the
        // saved options into the widgets.
        PlayerLoop.Frame();
        return menu;
    }

    /// <summary>
    /// Turns on only index and turns off the others. An index outside the group leaves them all
    /// off.
    /// </summary>
    static void Pick(List<UIToggle> group, int index) { for (int i = 0; i < group.Count; ++i) group[i].Set(i == index); }

    static int ConnectPad()
    {
        int pad = NativeStub_ConnectGamepad((int)Gamepad.Type.Xbox);
        // One frame so the input side sees the new pad before the menu opens.
        PlayerLoop.Frame();
        return pad;
    }

    [Fact]
    public void SavedVolumesDifficultyAndQualityApplyAtOnceAndComeBackAfterARestart()
    {
        // Boot comes before OpenMenu so the audio managers and overlay exist when the menu starts.
        Boot();
        var menu = OpenMenu<ControllerOptionsMenu>();
        mSound.masterVolumeSlider.value = 0.5f;
        mSound.musicVolumeSlider.value = 0.25f;
        mSound.sfxVolumeSlider.value = 0.75f;
        PlayerLoop.Frame();
        Assert.Equal(0.5f, MasterVolume.Instance.volume);
        // Music and SFX are scaled by the master value: 0.25 × 0.5 = 0.125 and 0.75 × 0.5 = 0.375.
        Assert.Equal(0.125f, MusicManager.Instance.musicVolume);
        Assert.Equal(0.375f, SFXManager.Instance.sfxVolume);
        // The GUI sound source is its template's volume times the SFX volume, compared to 5
        // decimal places.
        Assert.Equal(GUISFXManager.Instance.templateGUISFXSource.volume * 0.375f, GUISFXManager.Instance.src.volume, 5);

        Pick(menu.difficultyToggles, (int)Game.Difficulty.Hard);
        Pick(mGraphics.textureQualityToggles, 0);
        // Difficulty waits for OnSave, whereas the volumes above applied at once.
        Assert.Equal(Game.Difficulty.Normal, Game.difficulty);
        menu.OnSave();
        Assert.Equal(Game.Difficulty.Hard, Game.difficulty);
        // Texture toggle 0 becomes a masterTextureLimit of 2.
        Assert.Equal(2, QualitySettings.masterTextureLimit);

        Restart();
        // Zeroed after Restart, so the 2 checked after Boot can only come from the saved prefs.
        QualitySettings.masterTextureLimit = 0;
        Boot();
        Assert.Equal(0.5f, GameOptions.masterVolume);
        Assert.Equal(0.125f, MusicManager.Instance.musicVolume);
        Assert.Equal(0.375f, SFXManager.Instance.sfxVolume);
        Assert.Equal(Game.Difficulty.Hard, Game.difficulty);
        Assert.Equal(2, QualitySettings.masterTextureLimit);
        Assert.Empty(mErrors);
    }

    // Options saved after the progress was: a fresh start and the profile load of the sign-in keep them.
    [Fact]
    public void OptionsSavedAfterTheProgressSurviveARestartAndTheProfileLoad()
    {
        Boot();
        // The progress is written first, so the options saved after it must survive the later
        // profile load.
        SaveData.CreateAndMakeCurrent(SaveData.GetDefaultName()).Save(true);
        var menu = OpenMenu<ControllerOptionsMenu>();
        mSound.musicVolumeSlider.value = 0.25f;
        Pick(menu.difficultyToggles, (int)Game.Difficulty.Hard);
        menu.OnSave();

        Restart();
        Boot();
        Assert.NotNull(SaveData.LoadAndMakeCurrent(SaveData.GetDefaultName()));   // as FrontMenu.BindUser loads it
        Assert.Equal(0.25f, GameOptions.musicVolume);
        Assert.Equal(Game.Difficulty.Hard, Game.difficulty);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void PadCancelPutsBackTheVolumesAndTheVibrationTriedOut()
    {
        // Saved off before Boot, so the menu opens with vibration off.
        GameOptions.vibration = false;
        Boot();
        int pad = ConnectPad();
        var menu = OpenMenu<ControllerOptionsMenu>();

        menu.vibrationToggleOff.Set(false);
        menu.vibrationToggle.Set(true);
        // Turning vibration on plays a trial rumble: motor 1 at full at once, and motor 0 at 0
        // after 0.2 s.
        Assert.Equal(1f, NativeStub_GetGamepadMotor(pad, 1));
        PlayerLoop.RunSeconds(0.2f);
        Assert.Equal(0f, NativeStub_GetGamepadMotor(pad, 0));
        mSound.masterVolumeSlider.value = 0.2f;

        // B held at 255 is the pad's cancel. The saved vibration stays false and master volume
        // goes back to 1, not the 0.2 tried.
        NativeStub_SetGamepadButton(pad, (int)XboxGamepad.ButtonIndex.B, 255);
        PlayerLoop.Frame();
        Assert.False(GameOptions.vibration);
        Assert.Equal(1f, MasterVolume.Instance.volume);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ResetShowsTheDefaultsAndOnlySaveWritesDifficultyAndVibration()
    {
        GameOptions.difficulty = Game.Difficulty.Easy;
        GameOptions.vibration = false;
        // Saved values differ from the defaults, so the reset is visible.
        GameOptions.masterVolume = 0.3f;
        Boot();
        var menu = OpenMenu<ControllerOptionsMenu>();

        menu.ResetToDefaultValues();
        // The reset default master volume of 1 applies live. The difficulty toggles show index 1
        // (Normal), but Game.difficulty stays Easy until OnSave.
        Assert.Equal(1f, MasterVolume.Instance.volume);
        Assert.True(menu.difficultyToggles[1].value && !menu.difficultyToggles[0].value);
        Assert.Equal(Game.Difficulty.Easy, Game.difficulty);

        menu.OnSave();
        Assert.Equal(Game.Difficulty.Normal, Game.difficulty);
        Assert.True(GameOptions.vibration);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void VibrationSavedOffStopsABurstAndKeepsTheNextOneOff()
    {
        Boot();
        int pad = ConnectPad();
        var menu = OpenMenu<ControllerOptionsMenu>();
        // A 5-second burst at 0.6 on channel 0 is still running when vibration is saved off.
        InputManager.Instance.vibration[0].PlayBurst(0.6f, 5f);
        Assert.Equal(0.6f, NativeStub_GetGamepadMotor(pad, 0));

        menu.vibrationToggle.Set(false);
        menu.vibrationToggleOff.Set(true);
        menu.OnSave();
        PlayerLoop.Frame();
        Assert.Equal(0f, NativeStub_GetGamepadMotor(pad, 0));
        // A new burst after the save leaves motor 1 at 0.
        InputManager.Instance.vibration[1].PlayBurst(1f, 5f);
        Assert.Equal(0f, NativeStub_GetGamepadMotor(pad, 1));
        Assert.Empty(mErrors);
    }

    [Fact]
    public void CameraOptionsApplyTheDepthThresholdLiveAndCancelPutsItBack()
    {
        GameOptions.preferredControlMode = Game.ControlMode.Camera;
        RealSenseHost.Connect(8, 6, 300, 1300);
        Boot();
        var menu = OpenMenu<CameraOptionsMenu>();
        // The slider opens at 0.2, matching the 500 mm that the cancel restores. Moving it to 0.5
        // writes 800 at once, and Escape puts 500 back.
        Assert.Equal(0.2f, menu.depthSlider.value, 4);
        menu.depthSlider.value = 0.5f;
        Assert.Equal(800, GameOptions.depthButtonThresholdMM);
        PlayerLoop.PressKey(KeyCode.Escape);
        PlayerLoop.Frame();
        Assert.Equal(500, GameOptions.depthButtonThresholdMM);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void ResettingTheSaveDataAsksFirstThenStartsAFreshSaveAndForgetsThePrefs()
    {
        Boot();
        // A save and a master volume pref exist before the reset, so there is something to erase.
        Assert.True(SaveData.MustLoadOrCreate());
        SaveData.Current.GetGameData(Game.Difficulty.Normal).levels[0].memories[0].completed = true;
        SaveData.Current.Save(true);
        GameOptions.masterVolume = 0.5f;
        GameOptions.Save();
        var menu = OpenMenu<ControllerOptionsMenu>();
        Overlay overlay = GameManager.Instance.overlay;

        menu.OnReset();
        Assert.Equal(Localization.Get("saveDataResetPrompt"), overlay.confirmLabel.text);
        // Dismissing the first prompt leaves both the save file and the pref in place.
        overlay.Dismiss();
        Assert.True(SaveData.Exists("controller") && PlayerPrefs.HasKey("MasterVolume"));

        menu.OnReset();
        // A confirmed reset deletes the "controller" save and the prefs, and makes a fresh current
        // save without the completed memory.
        overlay.Confirm();
        Assert.Equal(Localization.Get("saveDataReset"), Message);
        Assert.False(SaveData.Exists("controller"));
        Assert.False(SaveData.Current.GetGameData(Game.Difficulty.Normal).levels[0].memories[0].completed);
        Assert.False(PlayerPrefs.HasKey("MasterVolume"));
        Assert.Empty(mErrors);
    }

    /// <summary>
    /// Null when the overlay is hidden, so comparing it with a localized string also proves a
    /// message is showing.
    /// </summary>
    string Message { get { return GameManager.Instance.overlay.visible ? GameManager.Instance.overlay.messageLabel.text : null; } }

    [Fact]
    public void SwitchingToCameraNeedsADepthCameraThenRestartsAtTheTutorial()
    {
        Boot();
        var menu = OpenMenu<ControllerOptionsMenu>();
        // No depth camera connected: an error message, and the control mode stays Controller.
        menu.SwitchToCameraControls();
        Assert.Equal(Localization.Get("switchToCameraError"), Message);
        Assert.Equal(Game.ControlMode.Controller, Game.controlMode);
        GameManager.Instance.overlay.Confirm();

        RealSenseHost.Connect(8, 6);
        // With a camera connected, the switch succeeds. Confirming its message starts a scene load
        // with Tutorial as the front menu's source.
        menu.SwitchToCameraControls();
        Assert.Equal(Game.ControlMode.Camera, Game.controlMode);
        Assert.Equal(Localization.Get("switchToCameraSuccess"), Message);
        GameManager.Instance.overlay.Confirm();
        Assert.True(GameManager.Instance.isLoadingScene);
        Assert.Equal(FrontMenu.Source.Tutorial, FrontMenu.source);
        Assert.Empty(mErrors);
    }

    [Fact]
    public void SwitchingToGamepadNeedsAPad()
    {
        GameOptions.preferredControlMode = Game.ControlMode.Camera;
        Boot();
        var menu = OpenMenu<CameraOptionsMenu>();
        // The constructor disconnected every pad, so this first switch fails.
        menu.SwitchToGamepadControls();
        Assert.Equal(Localization.Get("switchToGamepadError"), Message);
        Assert.Equal(Game.ControlMode.Camera, Game.controlMode);
        GameManager.Instance.overlay.Confirm();

        ConnectPad();
        menu.SwitchToGamepadControls();
        Assert.Equal(Game.ControlMode.Controller, Game.controlMode);
        Assert.Equal(Localization.Get("switchToGamepadSuccess"), Message);
        Assert.Empty(mErrors);
    }
}
